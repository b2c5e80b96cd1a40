/*
 * Version 62 loader whose Update, when the major version is 62, checks that none of nine listed
 * columns exists, then vacuums the global configuration. Each column found is reported through
 * SetError, which logs a serious error, adds a message to the container and sets ErrorOpeningFile.
 * The checks never stop early, so several columns found produce several messages.
 */
using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    public class DataLoader62 : DataLoader61
    {
        public DataLoader62() : base()
        {
            SetDbVersion("62.0.0");
        }

        public override void Update()
        {
            // The column check runs only when GetMajorVersion returns 62, but the vacuum runs in
            // every case.
            if(GetMajorVersion() == 62)
            {
                CheckHiddenV63();
            }
            DBUpdate dBUpdate = new DBUpdate();
            dBUpdate.VacuumConfigGlobal();
        }

        internal void CheckHiddenV63()
        {
            DBUpdate dBUpdate = new DBUpdate();
            // Each column is checked in the scope of its table; SelfserviceRemotePoints is the
            // only one checked in the global scope.
            if(dBUpdate.ColumnExists(DbScope.Module, "SelfservicePoints", "parameters"))
            {
                SetError("SelfservicePoints, parameters");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "Scanners", "parameters"))
            {
                SetError("Scanners, parameters");
            }
            if(dBUpdate.ColumnExists(DbScope.Global, "SelfserviceRemotePoints", "description"))
            {
                SetError("SelfserviceRemotePoints, description");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "EmptyIndicators", "share"))
            {
                SetError("EmptyIndicators, share");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "EmptyIndicators", "type"))
            {
                SetError("EmptyIndicators, type");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "EmptyIndicators", "mode"))
            {
                SetError("EmptyIndicators, mode");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "EmptyIndicators", "minAmountMl"))
            {
                SetError("EmptyIndicators, minAmountMl");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "CanFailureInputs", "delaySeconds"))
            {
                SetError("CanFailureInputs, delaySeconds");
            }
            if(dBUpdate.ColumnExists(DbScope.Module, "CanFailureInputs", "share"))
            {
                SetError("CanFailureInputs, share");
            }
        }
        
        private void SetError(string info)
        {
            // The same text goes both to the log and to TaltanorMessageContainer, saying that the
            // data is not version 62.0.0.
            LogWriter.Instance.Log(MessageType.ERROR_SERIOUS,
                info + ": Bei den Daten handelt es sich nicht um eine Version 62.0.0!");
            TaltanorMessageContainer.Add(MessageType.ERROR_SERIOUS,
                info + ": Bei den Daten handelt es sich nicht um eine Version 62.0.0!");
            // The flag is set on every hit and never cleared here, so one column found is enough
            // to flag the file.
            ErrorOpeningFile = true;
        }
    }
}
