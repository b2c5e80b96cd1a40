/*
 * Fills a button menu with one tile per data item for a menu connector. FillModuleData picks, by
 * the connector's FormConnectorEnum, which control and reservoir supply the items and how they are
 * filtered; FillGlobalData adds the items kept under module 0. Both hand every item to
 * AddButtonToMenue, which filters by the validator's messages unless every node is to be shown. It
 * then calls DoAddButtonToMenue, which can skip an item by the domain's lead-module check, or else
 * builds a child node and adds its tile. Filtered-out items yield a null tile, so any caller that
 * uses the returned tile must check for null.
 */
using System.Linq;
using ObsaTra.Model;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;
using ObsaTra.Model.UltraLight;
using ObsaTra.DataManager;

namespace ObsaTra.Desktop.Menue
{
	internal static class ButtonMenueInhalt
	{
		/// <summary>
		/// The data loader is fetched once and reused by every branch. Most branches read the
		/// reservoir for moduleNr, but RCS_PRODUCT uses the active module number, and CODE_CAP_KEY
		/// and both drink article group branches do not depend on moduleNr at all.
		/// </summary>
		internal static void FillModuleData(ButtonMenue taltanorButtonMenue, MenueKnoten myConnector, short moduleNr, ShowTreeNodeState showTreeNodeState, bool showAllOfDomain)
		{
			DataLoader dataLoader = DataLoaderFactory.Instance.GetDataLoader();
			switch (myConnector.FormConnectorEnum)
			{
				case FormConnectorEnum.DEVICES:
				case FormConnectorEnum.DEVICES_KEY:
					foreach (Device device in dataLoader.GetDeviceCtl().GetDevives(moduleNr))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, device, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.CAN_NODE_NO_DISPLAY:
					// The false argument asks for can nodes without a display; the
					// CAN_NODE_ONLY_DISPLAY branch passes true for the opposite set.
					foreach (CanNode canNode in dataLoader.GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr, false))
					{
						// If the can node has a circuit board, the tile is made for the board and
						// may get the termination icon. Otherwise the tile is made for the can
						// node itself, with no icon check.
						CircuitBoard circuitBoard = dataLoader.GetCircuitBoardCtl().GetCircuitBoard(canNode, true);
						if (circuitBoard != null)
						{
							ButtonKachel buttonKachel = AddButtonToMenue(taltanorButtonMenue, myConnector, circuitBoard, showTreeNodeState, showAllOfDomain);
							// The null check is needed because AddButtonToMenue returns null when
							// the item is filtered out.
							if (buttonKachel != null && dataLoader.GetCircuitBoardCtl().IsTerminated(circuitBoard))
							{
								buttonKachel.LayoutInfoBild = "Termination_On_16px";
							}
						}
						else
						{
							AddButtonToMenue(taltanorButtonMenue, myConnector, canNode, showTreeNodeState, showAllOfDomain);
						}
					}
					break;
				case FormConnectorEnum.FLOW_COUNTER:
					foreach (FlowCounter flowCounter in dataLoader.GetFlowCounterCtl().GetReservoir().GetSmartProducts(moduleNr))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, flowCounter, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.CAN_NODE_ONLY_DISPLAY:
					foreach (CanNode canNode2 in dataLoader.GetCanNodeCtl().GetReservoir().GetSmartProducts(moduleNr, true))
					{
						ButtonKachel buttonKachel2 = AddButtonToMenue(taltanorButtonMenue, myConnector, canNode2, showTreeNodeState, showAllOfDomain);
						// Here termination is asked of the can node directly, since these nodes
						// are not swapped for a circuit board.
						if (buttonKachel2 != null && dataLoader.GetCircuitBoardCtl().IsTerminated(canNode2))
						{
							buttonKachel2.LayoutInfoBild = "Termination_On_16px";
						}
					}
					break;
				case FormConnectorEnum.RCS_PRODUCT:
					foreach (RcdArticle rcdArticle in dataLoader.GetRcdArticleCtl().LoadRcdArticles(DataLoaderFactory.Instance.GetActiveModuleNr()))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, rcdArticle, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.CODE_CAP_KEY:
					foreach (CodeCapKey codeCapKey in dataLoader.GetCodeCapKeyCtl().CrtFirstOfCodeCapKeys())
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, codeCapKey, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.ULTRALIGHT_TEMPLATE_EDITOR:
					UltraLightCtl ultraLightCtl = new UltraLightCtl();
					// Each page is given its data through the same UltraLightCtl before its tile
					// is made from it.
					foreach (UltraLightPageSmartProduct ultraLightPageSmartProduct in ultraLightCtl.CreateLayout(moduleNr).GetPagesAsSmartProduct(moduleNr, false))
					{
						ultraLightCtl.SetPageData(ultraLightPageSmartProduct);
						AddButtonToMenue(taltanorButtonMenue, myConnector, ultraLightPageSmartProduct, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP:
					// FindAll drops null entries, so a gap in the reservoir's list never reaches
					// AddButtonToMenue. This branch lists POOL groups; the next one lists PRODUCT
					// groups.
					foreach (DrinkArticleGroup drinkArticleGroup in dataLoader.GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.POOL, false).FindAll((DrinkArticleGroup x) => x != null))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, drinkArticleGroup, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT:
					foreach (DrinkArticleGroup drinkArticleGroup2 in dataLoader.GetDrinkArticleGroupsCtl().GetReservoir().GetSmartProducts(DrinkArticleGroupTypeEnum.PRODUCT, false).FindAll((DrinkArticleGroup x) => x != null))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, drinkArticleGroup2, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.EMPTY_INDICATOR:
					// The domain flag passed to the reservoir comes from the config, not from the
					// showAllOfDomain parameter, which only takes effect later in
					// DoAddButtonToMenue.
					foreach (EmptyIndicator emptyIndicator in dataLoader.GetEmptyIndicatorCtl().GetReservoir().GetSmartProducts(moduleNr, ObsaTraConfig.Instance.GetShowElementsOfDomain()))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, emptyIndicator, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.SIDE_UP_STATION:
					foreach (SideUpStation sideUpStation in dataLoader.GetSideUpStationCtl().GetReservoir().GetSmartProducts(moduleNr))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, sideUpStation, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.TAP_START_VENTING:
					foreach (TapStartVenting tapStartVenting in dataLoader.GetTapStartVentingCtl().GetReservoir().GetSmartProducts(moduleNr))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, tapStartVenting, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.GENERAL_CARGO:
					// Only scales in general-cargo mode get a tile.
					foreach (Scale scale in dataLoader.GetScaleCtl().GetReservoir().GetSmartProducts(moduleNr).Where(x => x.Mode == ScaleModeEnum.GENERAL_CARGO))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, scale, showTreeNodeState, showAllOfDomain);
					}
					break;
				case FormConnectorEnum.PRESSURE_CONTROLLER:
					// Only pressure controllers whose type MuxPressureController reports as
					// visible in the menu get a tile.
					foreach (PressureController pressureController in dataLoader.GetPressureControllerCtl().GetReservoir().GetSmartProducts(moduleNr).Where(pc => MuxPressureController.IsVisibleInMenu(pc.Type)))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, pressureController, showTreeNodeState, showAllOfDomain);
					}
					break;
				default:
					// Any other form lists every item of the connector's own product control's
					// reservoir for the module, with no filtering beyond AddButtonToMenue.
					foreach (SmartProduct smartProduct3 in myConnector.MySmartProductCtl.GetSmartReservoir().GetSmartProducts<SmartProduct>(moduleNr))
					{
						AddButtonToMenue(taltanorButtonMenue, myConnector, smartProduct3, showTreeNodeState, showAllOfDomain);
					}
					break;
			}
		}

		/// <summary>
		/// Adds the tiles of the connector's global data: the items the reservoir keeps under
		/// module 0. A connector without global data or without a product control or reservoir adds none,
		/// nor do the forms whose own list in FillModuleData already holds their global items.
		/// </summary>
		internal static void FillGlobalData(ButtonMenue taltanorButtonMenue, MenueKnoten myConnector, ShowTreeNodeState showTreeNodeState)
		{
			if (!myConnector.GlobalData || myConnector.MySmartProductCtl?.GetSmartReservoir() == null
				|| myConnector.FormConnectorEnum is FormConnectorEnum.DRINK_ARTICLE_BEVERAGE_GROUP or FormConnectorEnum.DRINK_ARTICLE_GROUP_PRODUCT or FormConnectorEnum.DEVICES_KEY)
				return;
			// An article list shows only the articles of its own types.
			DrinkArticleTypeEnum[] typen = Masken.Stammdaten.UcArticleViewModel.GueltigeTypen(myConnector.FormConnectorEnum);
			// For example, a DrinkArticle whose Type is missing from typen is skipped, while a
			// SmartProduct that is not a DrinkArticle always passes.
			foreach (SmartProduct smartProduct in myConnector.MySmartProductCtl.GetSmartReservoir().GetSmartProducts<SmartProduct>(0)
				.Where(x => x is not DrinkArticle artikel || typen.Contains(artikel.Type)))
			{
				// Global items are passed with showAllOfDomain false, so the lead-module check in
				// DoAddButtonToMenue never hides them.
				AddButtonToMenue(taltanorButtonMenue, myConnector, smartProduct, showTreeNodeState, false);
			}
		}

		private static ButtonKachel AddButtonToMenue(ButtonMenue taltanorButtonMenue, MenueKnoten myConnector, SmartProduct smartProduct, ShowTreeNodeState showTreeNodeState, bool showAllOfDomain)
		{
			ButtonKachel result;
			// With ALL no validation runs, and every item goes straight to DoAddButtonToMenue.
			if (showTreeNodeState == ShowTreeNodeState.ALL)
			{
				result = DoAddButtonToMenue(taltanorButtonMenue, myConnector, smartProduct, showAllOfDomain);
			}
			else
			{
				// A fresh container per item keeps one item's messages from deciding another
				// item's visibility. Without a validator, the item is judged on this untouched
				// container.
				TaltanorMessageContainer taltanorMessageContainer = new TaltanorMessageContainer("");
				if (myConnector.TaltanorValidator != null)
				{
					myConnector.TaltanorValidator.Validate(smartProduct, taltanorMessageContainer);
				}
				// A tile is added only if the container holds the kind of message the state asks
				// for; otherwise the result is null.
				result = ((ButtonMenueInhalt.ShouldShow(showTreeNodeState, taltanorMessageContainer.HasWarning(), taltanorMessageContainer.HasError(), taltanorMessageContainer.HasInfo()) ? DoAddButtonToMenue(taltanorButtonMenue, myConnector, smartProduct, showAllOfDomain) : null));
			}
			return result;
		}

		/// <summary>
		/// Maps the state to the one flag it cares about; for example, ERROR with only a warning
		/// gives false. Any other state gives false. ALL falls here too, though AddButtonToMenue
		/// never passes it in.
		/// </summary>
		private static bool ShouldShow(ShowTreeNodeState showTreeNodeState, bool hasWarning, bool hasError, bool hasInfo)
		{
			switch (showTreeNodeState)
			{
				case ShowTreeNodeState.WARING:
					return hasWarning;
				case ShowTreeNodeState.ERROR:
					return hasError;
				case ShowTreeNodeState.INFO:
					return hasInfo;
				default:
					return false;
			}
		}

		private static ButtonKachel DoAddButtonToMenue(ButtonMenue taltanorButtonMenue, MenueKnoten myConnector, SmartProduct smartProduct, bool showAllOfDomain)
		{
			ButtonKachel result;
			// When showAllOfDomain is set, an item is shown only if the domain manager reports it
			// as lead module of that item. Otherwise nothing is added and null is returned.
			if (showAllOfDomain && !DataLoaderFactory.Instance.GetDataLoader().GetDomainManager().IsLeadModuleOf(smartProduct))
			{
				result = null;
			}
			else
			{
				// The child node links the item to its parent connector, and the menu's new tile
				// is returned, so callers can adjust it, for example by setting its info image.
				MenueKnoten knoten = MenueKnoten.ErzeugeButtonKind(myConnector, smartProduct);
				result = taltanorButtonMenue.AddTaltanorButton(knoten, smartProduct);
			}
			return result;
		}
	}
}
