/*
 * Holds CircuitBoard entries per module number, using the type from the Components namespace, with
 * typed lookup, a display split and merge-on-update. Update merges the incoming board into the
 * resident one. It also keeps the nested CAN node in step and corrects the node's type when the
 * two disagree.
 */
using ObsaTra.Model.Components;

using System;

namespace ObsaTra.Model.Reservoir
{
	[System.Serializable()]
	public class CircuitBoardReservoir : SmartReservoir
	{
		public CircuitBoardReservoir(System.Collections.Generic.List<Int16> modules)
		{
			InitDictionary(modules);
		}

		public System.Collections.Generic.List<CircuitBoard> GetSmartProducts(Int16 moduleNr)
		{
			System.Collections.Generic.List<CircuitBoard> liste = new System.Collections.Generic.List<CircuitBoard>();
			liste.AddRange(this.GetSmartProducts<CircuitBoard>(moduleNr));
			return liste;
		}
		public CircuitBoard GetSmartProduct(DBKey dBKey, bool logError = true)
		{
			if(DBUtilities.IsNullOrEmpty(dBKey))
			{ 
				return null;
			}
			foreach (var item in myListDictionary[dBKey.ModuleNr])
			{
				if (item.DBKey.Equals(dBKey))
				{
					return item as CircuitBoard;
				}
			}
			if(logError)
			{
				LogWriter.Instance.Log(MessageType.ERROR, "CircuitBoard mit dem Key " + dBKey + " konnte nicht eingelesen werden!");
				var stackTrace = new System.Diagnostics.StackTrace();

                LogWriter.Instance.Log(MessageType.ERROR, stackTrace.ToString());
            }
			return null;
		}
		/// <summary>
		/// A board is kept when its being a DISPLAY_MODULE matches display. So true returns only
		/// display boards and false all others, and both calls together cover the module.
		/// </summary>
		public System.Collections.Generic.List<CircuitBoard> GetSmartProducts(Int16 moduleNr, bool display)
		{
			System.Collections.Generic.List<CircuitBoard> liste = new System.Collections.Generic.List<CircuitBoard>();
			var cbForModule = this.GetSmartProducts<CircuitBoard>(moduleNr);

			foreach (var item in cbForModule)
			{
				if (item.CircuitBoardEnum.Equals(CircuitBoardEnum.DISPLAY_MODULE) == display) {
					liste.Add(item);
				}
			}

			return liste;
		}

		override internal void Update(SmartProduct smartProduct, DBKey dbKey)
		{
			if (smartProduct != null)
			{
				CircuitBoard circuitBoard = this.GetSmartProduct(dbKey);
				CircuitBoard smartProduct_Converted = (CircuitBoard)smartProduct;
				circuitBoard.Update(smartProduct_Converted);
				// The CanDisplay link and the delete flag follow the incoming board after the
				// merge.
				circuitBoard.SetCanDisplay(smartProduct_Converted.CanDisplay);
				circuitBoard.DeleteMeFlag = smartProduct_Converted.DeleteMeFlag;

				// The nested node is touched only when both boards carry one; if the incoming
				// board has none, the resident node stays as it was.
				if (circuitBoard.CanNode != null && smartProduct_Converted.CanNode != null)
				{
					// Node wird im CircuitBoard mit verwaltet, wichtig beim Einloggen
					circuitBoard.CanNode.Update(smartProduct_Converted.CanNode, true);

                    if (circuitBoard.CanNode.Type != smartProduct_Converted.CanNode.Type)
                    {
                        // wichtig beim Einloggen wenn CircuitBoard vom Typ IO ist aber im Schlüssel auf MainController steht
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "CircuitBoard: CanNode.Type wird geändert --> KW Prüfen");
                        // The type is set explicitly after the error is logged, so the resident
                        // node ends up with the incoming node's type.
                        circuitBoard.SetCanNodeType(smartProduct_Converted.CanNode.Type);
					}
                }
				
				if (this.testNachUpdate)
				{
					Util.TestNachUpdate(circuitBoard, smartProduct);
				}
			}
		}

	}
}
