using System;

namespace ObsaTra.DataManager
{
    /// <summary>
    /// Mögliche Ergebnisse einer ObsaTraDataBaseProcessor.IsNewModuleNumberValid() - Prüfung.
    /// </summary>
    internal enum NewModuleNumberState
    {
        /// <summary>
        /// ModuleNumber ist zulässig.
        /// </summary>
        Valid,

        /// <summary>
        /// ModuleNumber ist außerhalb des zugelässigen Wertebereiches.
        /// </summary>
        OutOfRange,

        /// <summary>
        /// ModuleNumber ist bereits in Verwendung.
        /// </summary>
        AlreadyExists,
    };

    /// <summary>
    /// Mögliche Tabellenbezeichnungen in der Datenbank.
    /// </summary>
    internal enum TableName
    {
        /// <summary>
        /// AccessCodes
        /// </summary>
        AccessCodes,

        /// <summary>
        /// BillingSetting
        /// </summary>
        BillingSetting,

        /// <summary>
        /// CanDomains
        /// </summary>
        CanDomains,

        /// <summary>
        /// CanDomainNames
        /// </summary>
        CanDomainNames,

        /// <summary>
        /// DrinkArticles
        /// </summary>
        DrinkArticles,

        /// <summary>
        /// DrinkArticlesInUse
        /// </summary>
        DrinkArticlesInUse,

        /// <summary>
        /// EmailAccounts
        /// </summary>
        EmailAccounts,

        /// <summary>
        /// EmailRecipients
        /// </summary>
        EmailRecipients,

        /// <summary>
        /// FlowCounterTemplates
        /// </summary>
        FlowCounterTemplates,

        /// <summary>
        /// GlobalLocks
        /// </summary>
        GlobalLocks,

        /// <summary>
        /// GlobalSettings
        /// </summary>
        GlobalSettings,

        /// <summary>
        /// KeyValueStore
        /// </summary>
        KeyValueStore,

        /// <summary>
        /// Location
        /// </summary>
        Location,

        /// <summary>
        /// LockGroup
        /// </summary>
        LockGroup,

        /// <summary>
        /// PouringTransponder
        /// </summary>
        PouringTransponder,

        /// <summary>
        /// Users
        /// </summary>
        Users,

        /// <summary>
        /// UserGroups
        /// </summary>
        UserGroups,

        /// <summary>
        /// Images
        /// </summary>
        Images,

        /// <summary>
        /// AllowedTableRanges
        /// </summary>
        AllowedTableRanges,

        /// <summary>
        /// AuxValves
        /// </summary>
        AuxValves,

        /// <summary>
        /// BonParserCashes
        /// </summary>
        BonParserCashes,

        /// <summary>
        /// CanDisplays
        /// </summary>
        CanDisplays,

        /// <summary>
        /// CanFailureInputs
        /// </summary>
        CanFailureInputs,

        /// <summary>
        /// CanNodes
        /// </summary>
        CanNodes,

        /// <summary>
        /// CanTempSensors
        /// </summary>
        [Obsolete(Deprecated.CanTempSensor)]
        CanTempSensors,

        /// <summary>
        /// Cashes
        /// </summary>
        Cashes,

        /// <summary>
        /// CashTicketPrinters
        /// </summary>
        CashTicketPrinters,

        /// <summary>
        /// CodeCapDevices
        /// </summary>
        CodeCapDevices,

        /// <summary>
        /// ContainerScalePools
        /// </summary>
        ContainerScalePools,

        /// <summary>
        /// DedicatedArticles
        /// </summary>
        DedicatedArticles,

        /// <summary>
        /// Devices
        /// </summary>
        Devices,

        /// <summary>
        /// DspiDevices
        /// </summary>
        DspiDevices,

        /// <summary>
        /// EmptyIndicators
        /// </summary>
        EmptyIndicators,

        /// <summary>
        /// FlowCounters
        /// </summary>
        FlowCounters,

        /// <summary>
        /// InforCashes
        /// </summary>
        InforCashes,

        /// <summary>
        /// Keys
        /// </summary>
        Keys,

        /// <summary>
        /// Locks
        /// </summary>
        Locks,

        /// <summary>
        /// MixSequences
        /// </summary>
        MixSequences,

        /// <summary>
        /// Module
        /// </summary>
        Module,

        /// <summary>
        /// NetworkInterfaces
        /// </summary>
        NetworkInterfaces,

        /// <summary>
        /// PouringDefaults
        /// </summary>
        PouringDefaults,

        /// <summary>
        /// PouringDevices
        /// </summary>
        PouringDevices,

        /// <summary>
        /// Printers
        /// </summary>
        Printers,

        /// <summary>
        /// ScaleDoors
        /// </summary>
        ScaleDoors,

        /// <summary>
        /// ScaleDoorSensors
        /// </summary>
        ScaleDoorSensors,

        /// <summary>
        /// ScaleDoorUsers
        /// </summary>
        ScaleDoorUsers,

        /// <summary>
        /// Scales
        /// </summary>
        Scales,

        /// <summary>
        /// Scanners
        /// </summary>
        Scanners,

        /// <summary>
        /// SelfservicePoints
        /// </summary>
        SelfservicePoints,

        /// <summary>
        /// SelfserviceRemotePoints
        /// </summary>
        SelfserviceRemotePoints,

        /// <summary>
        /// SerialInterfaces
        /// </summary>
        SerialInterfaces,

        /// <summary>
        /// TapKeys
        /// </summary>
        TapKeys,

        /// <summary>
        /// TapLayouts
        /// </summary>
        TapLayouts,

        /// <summary>
        /// TapPools
        /// </summary>
        TapPools,

        /// <summary>
        /// Valves
        /// </summary>
        Valves
    }

}
