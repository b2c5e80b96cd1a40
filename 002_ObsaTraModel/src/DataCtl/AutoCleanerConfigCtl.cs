/*
 * Manages auto-cleaner configurations per module: it creates new ones, relinks their CanNode and
 * FlowCounter references to reservoir instances, and finds a module's config by CAN node, flow
 * counter or module number. It also lists the CAN nodes of max-cleaner circuit boards that no
 * config uses yet. GetCleaningConfig has MuxAutoCleaning pick the module from those that own a
 * config, then returns that module's first config.
 */
namespace ObsaTra.Model.DataCtl;

using System.Collections.Generic;
using System.Linq;
using ObsaTra.Model.Components;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.InitData;
using ObsaTra.Model.Mux;
using ObsaTra.Model.Reservoir;

public class AutoCleanerConfigCtl : SmartProductCtl
{
    public AutoCleanerConfigCtl(AutoCleanerConfigFactory smartFactory, AutoCleanerConfigReservoir smartReservoir)
    {
        SetReservoir(smartReservoir);
        SetFactory(smartFactory);
    }

    internal AutoCleanerConfigReservoir GetReservoir() => smartReservoir as AutoCleanerConfigReservoir;

    internal AutoCleanerConfig InitNewSmartProduct(short moduleNr)
    {
        // A new config carries int.MinValue as its id and is then passed to InitDataManager to be
        // initialised.
        AutoCleanerConfig autoCleanerConfig = new(moduleNr, int.MinValue);
        InitDataManager.Instance.InitSmartProduct(autoCleanerConfig);
        return autoCleanerConfig;
    }

    internal void SetCanNodes(CanNodeReservoir canNodeReservoir)
    {
        foreach (short moduleNr in GetReservoir().GetModuleNumbers())
        {
            foreach (AutoCleanerConfig cleanerConfig in GetReservoir().GetSmartProducts(moduleNr))
            {
                if (cleanerConfig.CanNode != null)
                {
                    // The reservoir lookup uses the node's DBKey and gets the current node passed
                    // along as well, and whatever it returns becomes the config's node.
                    cleanerConfig.SetCanNode(canNodeReservoir.GetSmartProduct(cleanerConfig.CanNode.DBKey, cleanerConfig.CanNode));
                }
                else
                {
                    // A config with no CanNode is logged as a serious error, while a missing
                    // FlowCounter in SetFlowCounter is skipped without a log.
                    LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AutoCleanerConfigCtl.SetCanNodes: CanNode konnte nicht geladen werden", cleanerConfig);
                }
            }
        }
    }

    internal void SetFlowCounter(FlowCounterReservoir flowCounterReservoir)
    {
        foreach (short moduleNr in GetReservoir().GetModuleNumbers())
        {
            foreach (AutoCleanerConfig cleanerConfig in GetReservoir().GetSmartProducts(moduleNr))
            {
                // Configs with no flow counter, or one with an empty DBKey, are left as they are.
                if (cleanerConfig.FlowCounter != null && !cleanerConfig.FlowCounter.DBKey.IsEmpty)
                {
                    FlowCounter flowCounter = flowCounterReservoir.GetSmartProduct(cleanerConfig.FlowCounter.DBKey, true);
                    if (flowCounter == null)
                    {
                        LogWriter.Instance.Log(MessageType.ERROR_SERIOUS, "AutoCleanerConfigCtl.SetFlowCounter: FlowCounter konnte nicht geladen werden", cleanerConfig);
                        // On a failed lookup the old reference stays and the loop moves on to the
                        // next config.
                        continue;
                    }

                    cleanerConfig.SetFlowCounter(flowCounter);
                }
            }
        }
    }

    /// <summary>
    /// Nodes are matched by Id inside the node's own module, so canNode must not be null.
    /// </summary>
    internal AutoCleanerConfig GetAutoCleanerConfig(CanNode canNode) => GetReservoir().GetSmartProducts(canNode.ModuleNr).FirstOrDefault(
            x => x.CanNode != null && x.CanNode.Id == canNode.Id);

    internal AutoCleanerConfig GetAutoCleanerConfig(FlowCounter flowCounter)
    {
        if (flowCounter == null || flowCounter.DBKey.IsEmpty)
        {
            return null;
        }

        // An empty DBKey never matches, and the comparison itself is left to
        // DBUtilities.DBKeyEquals.
        return GetReservoir().GetSmartProducts(flowCounter.ModuleNr).FirstOrDefault(
            x => DBUtilities.DBKeyEquals(x.FlowCounter, flowCounter));
    }

    internal bool ModuleHasConfig(short moduleNr)
    {
        return GetReservoir().GetSmartProducts(moduleNr).Any();
    }

    internal List<CanNode> GetCanNodesAvailableToUse(short moduleNr)
    {
        // These are the CAN node ids already used by this module's configs.
        List<int> configuredIds = GetReservoir().GetSmartProducts(moduleNr).Where(c => c.CanNode != null).Select(c => c.CanNode.Id).ToList();
        // Only max-cleaner boards whose node is not yet used are offered; for example, boards with
        // nodes 3, 5 and 7 and a config using 5 give nodes 3 and 7.
        return GetDataLoader().GetCircuitBoardCtl().GetReservoir().GetSmartProducts(moduleNr)
            .Where(x => x.IsMaxCleaner())
            .Where(x => !configuredIds.Contains(x.CanNode.Id))
            .Select(x => x.CanNode)
            .ToList();
    }

    internal AutoCleanerConfig GetAutoCleanerConfig(short moduleNr)
    {
        // If a module has several configs, only the first is returned, and null when there are
        // none.
        return GetReservoir().GetSmartProducts(moduleNr).FirstOrDefault();
    }

    internal List<short> GetModuleNumbersWithConfig()
    {
        // Modules are sorted in ascending order before they are passed to the resolver.
        return GetReservoir().GetModuleNumbers()
            .Where(ModuleHasConfig)
            .OrderBy(m => m)
            .ToList();
    }

    internal AutoCleanerConfig GetCleaningConfig(int cleaningMasterModuleId)
    {
        CleaningModuleResolutionEnum resolution = MuxAutoCleaning.ResolveCleaningModule(
            cleaningMasterModuleId,
            GetModuleNumbersWithConfig(),
            out short resolvedModuleNumber);

        // Only EXPLICIT and AUTO resolutions give a usable module number; any other result returns
        // null, and resolvedModuleNumber is ignored.
        if (resolution != CleaningModuleResolutionEnum.EXPLICIT
            && resolution != CleaningModuleResolutionEnum.AUTO)
        {
            return null;
        }

        return GetAutoCleanerConfig(resolvedModuleNumber);
    }
}
