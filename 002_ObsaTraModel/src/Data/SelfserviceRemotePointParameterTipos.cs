/*
 * Holds the settings of a TCP-connected remote point: server address, port, communication timeout,
 * the integers TiposSysNo, TiposPers and TiposTable, and Serial. Both constructors, and
 * LoadParameter on empty input, set the address to an empty string and every integer to 0.
 * Otherwise LoadParameter copies all values from a deserialised JSON object. No value is
 * encrypted, so Encrypt, Decript and ResetPasswords do nothing. The form methods carry the server
 * address in the form's ApiUrl field and the port in ServerPort.
 */
using Newtonsoft.Json;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;

namespace ObsaTra.Model.Data
{
    public class SelfserviceRemotePointParameterTipos : SelfserviceRemotePointParameter, IEquatable<SelfserviceRemotePointParameterTipos>
    {
        // Eigenschaften
        public string TcpServerAddress { get; set; }
        public int TcpServerPort { get; set; }
        public int TimeoutCommunication { get; set; }
        public int TiposSysNo { get; set; }
        public int TiposPers { get; set; }
        public int TiposTable { get; set; }

        // Konstruktoren
        public SelfserviceRemotePointParameterTipos()
        {
            TcpServerAddress = string.Empty;
            TcpServerPort = 0;
            TimeoutCommunication = 0;
            TiposSysNo = 0;
            TiposPers = 0;
            TiposTable = 0;
            Serial = string.Empty;
        }

        public SelfserviceRemotePointParameterTipos(string parameters)
        {
            TcpServerAddress = string.Empty;
            TcpServerPort = 0;
            TimeoutCommunication = 0;
            TiposSysNo = 0;
            TiposPers = 0;
            TiposTable = 0;
            // Every value except Serial gets its default before loading, so empty input leaves
            // Serial untouched.
            LoadParameter(parameters);
        }

        internal override bool SupportsSerialNumber() { return false; }

        internal override void ResetPasswords() { }

        // Methoden
        public override SelfserviceRemotePointEnum GetSelfserviceRemotePointEnum()
        {
            return SelfserviceRemotePointEnum.TIPOS;
        }

        public override void LoadParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                // Empty input resets the address and the five numbers but leaves Serial as it was.
                TcpServerAddress = string.Empty;
                TcpServerPort = 0;
                TimeoutCommunication = 0;
                TiposSysNo = 0;
                TiposPers = 0;
                TiposTable = 0;
                return;
            }

            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include
                };
                // Missing keys keep the 0 and empty-string defaults of the temporary object. A
                // JSON null for TcpServerAddress is copied as null, while a null for an int
                // property makes Json.NET throw a JsonException, which the catch below logs.
                SelfserviceRemotePointParameterTipos obj = JsonConvert.DeserializeObject<SelfserviceRemotePointParameterTipos>(parameter, settings);
                if (obj != null)
                {
                    TcpServerAddress = obj.TcpServerAddress;
                    TcpServerPort = obj.TcpServerPort;
                    TimeoutCommunication = obj.TimeoutCommunication;
                    TiposSysNo = obj.TiposSysNo;
                    TiposPers = obj.TiposPers;
                    TiposTable = obj.TiposTable;
                    Serial = obj.Serial;

                    // Decript is empty here, so this call changes no value.
                    Decript(GetCryptKey());
                }
                else
                {
                    // A JSON null produces no object; the throw routes it to the catch, which logs
                    // it and leaves every property unchanged.
                    throw new JsonException("Fehler beim Deserialisieren der JSON-Zeichenkette.");
                }
            }
            catch (JsonException ex)
            {
                LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "Fehler beim Deserialisieren der JSON-Zeichenkette: " + ex.Message);
            }
        }

        internal override void Encrypt(string serialNr)
        {
        }

        internal override void Decript(string serialNr)
        {
        }

        public override void ApplyFormData(SelfserviceRemotePointFormData form)
        {
            // The address comes from the form's ApiUrl field and the port from ServerPort, the
            // same fields the ZVT parameter class uses for its address and port.
            TcpServerAddress = form.ApiUrl;
            TcpServerPort = form.ServerPort;
            TimeoutCommunication = form.TimeoutCommunication;
            TiposSysNo = form.TiposSysNo;
            TiposPers = form.TiposPers;
            TiposTable = form.TiposTable;
        }

        public override void FillFormData(SelfserviceRemotePointFormData form)
        {
            form.ApiUrl = TcpServerAddress;
            form.ServerPort = TcpServerPort;
            form.TimeoutCommunication = TimeoutCommunication;
            form.TiposSysNo = TiposSysNo;
            form.TiposPers = TiposPers;
            form.TiposTable = TiposTable;
        }

        // Gleichheitsmethoden
        public override bool Equals(object obj)
        {
            return Equals(obj as SelfserviceRemotePointParameterTipos);
        }

        public bool Equals(SelfserviceRemotePointParameterTipos other)
        {
            // Serial is not compared; all six connection values must match.
            return other != null &&
                   TcpServerAddress == other.TcpServerAddress &&
                   TcpServerPort == other.TcpServerPort &&
                   TimeoutCommunication == other.TimeoutCommunication &&
                   TiposSysNo == other.TiposSysNo &&
                   TiposPers == other.TiposPers &&
                   TiposTable == other.TiposTable;
        }

        public override int GetHashCode()
        {
            int hashCode = 711238356;
            // Each value is folded in with the same multiplier, so swapping two different values
            // such as TiposPers 1 and TiposTable 2 changes the hash. Overflow wraps in the default
            // unchecked context.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TcpServerAddress);
            hashCode = hashCode * -1521134295 + TcpServerPort.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeoutCommunication.GetHashCode();
            hashCode = hashCode * -1521134295 + TiposSysNo.GetHashCode();
            hashCode = hashCode * -1521134295 + TiposPers.GetHashCode();
            hashCode = hashCode * -1521134295 + TiposTable.GetHashCode();
            return hashCode;
        }
    }
}
