namespace ObsaTra.Model.DataFactory
{
    /// <summary>
    /// Creates the factories whose table layout changed between database versions. For a base
    /// factory X it takes the class X_NN with the highest NN that is not above the major version of
    /// the loaded database, or X itself when the database is older than every X_NN.
    /// </summary>
    public class DataFactory
    {
        private int majorVersion;

        public DataFactory(int majorVersion)
        {
            this.majorVersion = majorVersion;
        }

        /// <summary>
        /// Factories created after this call read and write the layout of the new major version.
        /// </summary>
        internal void SetMajorVersion(int majorVersion)
        {
            this.majorVersion = majorVersion;
        }

        private T Crt<T>() where T : SmartFactory
        {
            Type factoryType = typeof(T);
            int factoryVersion = int.MinValue;
            string prefix = typeof(T).Name + "_";
            foreach (Type type in typeof(T).Assembly.GetTypes())
            {
                if (type.Namespace == typeof(T).Namespace && type.Name.StartsWith(prefix)
                    && int.TryParse(type.Name.Substring(prefix.Length), out int version)
                    && version <= majorVersion && version > factoryVersion && typeof(T).IsAssignableFrom(type))
                {
                    factoryType = type;
                    factoryVersion = version;
                }
            }
            return (T)Activator.CreateInstance(factoryType);
        }

        internal BillingSettingFactory CrtBillingSettingFactory() => Crt<BillingSettingFactory>();
        internal CanNodeFactory CrtCanNodeFactory() => Crt<CanNodeFactory>();

        /// <summary>
        /// From version 63 on CanSensors replace CanTempSensors, so there is no factory for them.
        /// </summary>
        internal CanTempSensorFactory CrtCanTempSensorFactory() => majorVersion < 63 ? Crt<CanTempSensorFactory>() : null;
        internal ContainerScalePoolFactory CrtContainerScalePoolFactory() => Crt<ContainerScalePoolFactory>();
        internal DrinkArticleFactory CrtDrinkArticleFactory() => Crt<DrinkArticleFactory>();
        internal DrinkArticleGroupsFactory CrtDrinkArticleGroupsFactory() => Crt<DrinkArticleGroupsFactory>();
        internal EmptyIndicatorFactory CrtEmptyIndicatorFactory() => Crt<EmptyIndicatorFactory>();
        internal GlobalSettingsFactory CrtGlobalSettingsFactory() => Crt<GlobalSettingsFactory>();
        internal ImageFactory CrtImageFactory() => Crt<ImageFactory>();
        internal KeyFactory CrtKeyFactory() => Crt<KeyFactory>();
        internal ModuleFactory CrtModuleFactory() => Crt<ModuleFactory>();
        internal ScaleDoorFactory CrtScaleDoorFactory() => Crt<ScaleDoorFactory>();
        internal ScaleDoorSensorFactory CrtScaleDoorSensorFactory() => Crt<ScaleDoorSensorFactory>();
        internal ScaleFactory CrtScaleFactory() => Crt<ScaleFactory>();
        internal ScannerFactory CrtScannerFactory() => Crt<ScannerFactory>();
        internal SelfservicePointFactory CrtSelfservicePointFactory() => Crt<SelfservicePointFactory>();
        internal TapPoolFactory CrtTapPoolFactory() => Crt<TapPoolFactory>();
        internal UserFactory CrtUserFactory() => Crt<UserFactory>();
        internal UserGroupFactory CrtUserGroupFactory() => Crt<UserGroupFactory>();
        internal ValveFactory CrtValveFactory() => Crt<ValveFactory>();
    }
}
