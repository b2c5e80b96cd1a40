/*
 * Models a scale circuit board that extends CircuitBoard with deep copying and value equality.
 * Clone builds a fresh instance from a cloned CanNode and the board enum, calls Update with the
 * source, then copies the display, the master and slave nodes, and each item of five collections.
 * Equality and hashing add only the scale and door-sensor quantities to the base comparison.
 */
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using System;
using System.Collections.Concurrent;

namespace ObsaTra.Model.Components
{
    [Serializable]
    public class CircuitBoardScale : CircuitBoard, IEquatable<CircuitBoardScale>
    {
        public CircuitBoardScale(CanNode canNode, CircuitBoardEnum circuitBoardEnum, CircuitBoardParam circuitBoardParam) : base(canNode, circuitBoardEnum, circuitBoardParam)
        {
            // The display starts as null here, and Clone sets a cloned display afterwards.
            SetCanDisplay(null);
        }
        public CircuitBoardScale(CanNode canNode, CircuitBoardEnum circuitBoardEnum) : base(canNode, circuitBoardEnum)
        {
            SetCanDisplay(null);
        }
        public override CircuitBoard Clone()
        {
            CircuitBoardScale clone = new(CanNode.Clone(CanNode), CircuitBoardEnum);
            clone.Update(this);
            clone.SetCanDisplay(CanDisplay.Clone(CanDisplay));
            clone.MDB_CanNode_Master = CanNode.Clone(MDB_CanNode_Master);
            clone.MDB_CanNode_Slave = CanNode.Clone(MDB_CanNode_Slave);

            foreach (ScaleDoorSensor item in this.ScaleDoorSensors)
            {
                clone.ScaleDoorSensors.Add(ScaleDoorSensor.Clone(item));
            }
            foreach (Scale item in this.Scales)
            {
                clone.Scales.Add(Scale.Clone(item));
            }
            foreach (CanFailureInputs item in this.CanFailureInputs)
            {
                // The Data. prefix is needed because the CanFailureInputs property name shadows
                // the type of the same name.
                clone.CanFailureInputs.Add(Data.CanFailureInputs.Clone(item));
            }
            foreach (CanTempSensor item in this.CanTempSensors)
            {
                clone.CanTempSensors.Add(CanTempSensor.Clone(item));
            }
            foreach (CanSensor item in this.CanSensors)
            {
                clone.CanSensors.Add(CanSensor.Clone(item));
            }
            return clone;
        }
        public override bool Equals(object obj)
        {
            // An object that is not a CircuitBoardScale becomes null, which the typed overload
            // rejects.
            return Equals(obj as CircuitBoardScale);
        }
        public bool Equals(CircuitBoardScale? other)
        {
            // Collection items are not compared here, so boards with equal quantities but
            // different scales count as equal when the base comparison matches.
            return other != null &&
                   base.Equals(other) &&
                   ScalesQuantity == other.ScalesQuantity &&
                   ScaleDoorSensorsQuantity == other.ScaleDoorSensorsQuantity;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                int hashCode = -2147174350;
                hashCode = hashCode * -1521134295 + base.GetHashCode();
                hashCode = hashCode * -1521134295 + ScalesQuantity.GetHashCode();
                hashCode = hashCode * -1521134295 + ScaleDoorSensorsQuantity.GetHashCode();
                return hashCode;
            }
        }
    }
}
