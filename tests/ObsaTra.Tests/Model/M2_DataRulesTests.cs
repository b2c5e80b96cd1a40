using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Domain;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// Rules of the record classes whose values go to the device as they are: the bits of a key's
    /// extended settings, its time window, the packed mode of a tap pool, the adjust range of a flow
    /// counter template and the encrypted parameters of a self-service remote point; and how copies
    /// of records (clone, update, duplicate) treat the records they point to.
    /// </summary>
    public class M2_DataRulesTests
    {
        [Fact]
        public void KeySwitchesAreTheBitsOfExtendedSettings()
        {
            var key = new Key(1, 7) { Type = KeyTypeEnum.TAP };

            key.StaffAllowed = true;
            key.BreakfastAllowed = true;
            key.UseTilitiongStation = true;
            key.SelfServiceNotDefaultDisallowed = true;
            Assert.Equal(8 | 16 | 128 | 32768, key.ExtendedSettings);

            // The release mode takes bits 0 and 1 and leaves the switches alone.
            key.Restrictions = TastenfreigabeEnum.DEBITLOCK;
            Assert.Equal(2 | 8 | 16 | 128 | 32768, key.ExtendedSettings);
            key.Restrictions = TastenfreigabeEnum.ALWAYS;
            Assert.Equal(1 | 8 | 16 | 128 | 32768, key.ExtendedSettings);

            key.StaffAllowed = false;
            Assert.Equal(1 | 16 | 128 | 32768, key.ExtendedSettings);

            // A stored value reads back as the switches.
            key.ExtendedSettings = 4 | 512 | 8192;
            Assert.True(key.TimeLimitationActive);
            Assert.True(key.UserDisallowed);
            Assert.True(key.DebitWaiterDisallowed);
            Assert.False(key.ManagerDisallowed);
            Assert.Equal(TastenfreigabeEnum.STANDARD, key.Restrictions);
        }

        [Fact]
        public void PermanentDebitIsKeptOnlyOnTapAndTapPoolKeys()
        {
            var tap = new Key(1, 1) { Type = KeyTypeEnum.TAP };
            tap.DebitPermanent = DebitPermanentEnum.ACTIVE;
            Assert.Equal(1 << 28, tap.ExtendedSettings);
            tap.DebitPermanent = DebitPermanentEnum.ALLOWED;
            Assert.Equal(1 << 29, tap.ExtendedSettings);
            Assert.Equal(DebitPermanentEnum.ALLOWED, tap.DebitPermanent);
            tap.ResetDebitPermanentIfUnsupported();
            Assert.Equal(DebitPermanentEnum.ALLOWED, tap.DebitPermanent);

            var module = new Key(1, 2) { Type = KeyTypeEnum.MODULE, StaffAllowed = true };
            module.DebitPermanent = DebitPermanentEnum.ACTIVE;
            module.ResetDebitPermanentIfUnsupported();
            Assert.Equal(DebitPermanentEnum.NOT_ACTIVE, module.DebitPermanent);
            Assert.Equal(8, module.ExtendedSettings);
        }

        [Fact]
        public void KeyTimeWindowIsSecondsOfTheDay()
        {
            var key = new Key(1, 3);
            key.TimeEnabled = "07:30";
            key.TimeDisabled = "22:15";
            Assert.Equal(27000, key.GetTimeEnabled());
            Assert.Equal(80100, key.GetTimeDisabled());
            Assert.Equal("07:30", key.TimeEnabled);
            Assert.True(key.HasOrderedTimeWindow());

            key.TimeDisabled = "06:00";
            Assert.False(key.HasOrderedTimeWindow());

            // Without time limitation the key is free the whole day, up to 23:59:59.
            key.TimeLimitationActive = true;
            key.ResetTimeLimitationWindow();
            Assert.False(key.TimeLimitationActive);
            Assert.Equal(0, key.GetTimeEnabled());
            Assert.Equal(86399, key.GetTimeDisabled());
        }

        [Fact]
        public void TapPoolModeAndFlagsArePackedIntoOneValue()
        {
            var tapPool = new TapPool(1, 3);
            tapPool.Mode = TapPoolModeEnum.ORDER_QUANTITY;
            tapPool.SecurityStop = true;
            tapPool.EnableImmediately = false;
            // Mode takes bits 0 and 1, SecurityStop bit 8, EnableImmediately bit 9.
            Assert.Equal(1 | 256, tapPool.ModeFlags);

            tapPool.ModeFlags = 2 | 512;
            Assert.Equal(TapPoolModeEnum.SINGLE_QUANTITY, tapPool.Mode);
            Assert.False(tapPool.SecurityStop);
            Assert.True(tapPool.EnableImmediately);
        }

        [Fact]
        public void FlowCounterTemplateGivesTheAdjustRange()
        {
            var template = new FlowCounterTemplate(4) { ImpulsesPerLiter = 5000, AdjustTolerancePercent = 10 };
            Assert.Equal(4500, template.GetMinImpulsesPerLiter());
            Assert.Equal(5500, template.GetMaxImpulsesPerLiter());
        }

        [Fact]
        public void RemotePointParametersKeepSecretsEncryptedAndUnknownSettings()
        {
            var remotePoint = new SelfserviceRemotePoint(1, 5, SelfserviceRemotePointEnum.NOVACOM);
            remotePoint.SetParameter("{\"Serial\":\"4711\",\"ApiUrl\":\"http://localhost/api\",\"ApiKey\":\"\",\"BearerUser\":\"user\",\"BearerPassword\":\"\",\"Extra\":\"kept\"}");
            var parameter = (SelfserviceRemotePointParameterNovacom)remotePoint.SelfserviceRemotePointParameter;
            parameter.ApiKey = "key-123";
            parameter.BearerPassword = "secret";

            string stored = remotePoint.GetParameter();

            // The file holds cipher text only, the object keeps the plain text.
            Assert.DoesNotContain("secret", stored);
            Assert.DoesNotContain("key-123", stored);
            Assert.Contains("\"Extra\":\"kept\"", stored);
            Assert.Equal("secret", parameter.BearerPassword);

            var loaded = new SelfserviceRemotePoint(1, 5, SelfserviceRemotePointEnum.NOVACOM);
            loaded.SetParameter(stored);
            var loadedParameter = (SelfserviceRemotePointParameterNovacom)loaded.SelfserviceRemotePointParameter;
            Assert.Equal("secret", loadedParameter.BearerPassword);
            Assert.Equal("key-123", loadedParameter.ApiKey);
            Assert.Equal("http://localhost/api", loadedParameter.ApiUrl);
        }

        [Fact]
        public void RemotePointParametersKeepTheStoredSerial()
        {
            foreach (var type in new[] { SelfserviceRemotePointEnum.MDB, SelfserviceRemotePointEnum.SA_TICKET,
                SelfserviceRemotePointEnum.ZVT, SelfserviceRemotePointEnum.REMOTE_FEEDBACK })
            {
                var remotePoint = new SelfserviceRemotePoint(1, 6, type);
                remotePoint.SetParameter("{\"Serial\":\"4711\"}");

                Assert.Equal("4711", remotePoint.SelfserviceRemotePointParameter.Serial);
                Assert.Contains("\"Serial\":\"4711\"", remotePoint.GetParameter());
            }
        }

        [Fact]
        public void RemotePointParametersWithTheSamePlusAreEqual()
        {
            foreach (var type in new[] { SelfserviceRemotePointEnum.FISKALTRUST, SelfserviceRemotePointEnum.SA_PRE_ORDER_REMOTE })
            {
                string json = "{\"Serial\":\"4711\",\"ApiUrl\":\"http://localhost/api\",\"PluList\":[12,7]}";
                var first = new SelfserviceRemotePoint(1, 7, type);
                first.SetParameter(json);
                var second = new SelfserviceRemotePoint(1, 7, type);
                second.SetParameter(json);

                Assert.Equal<object>(first.SelfserviceRemotePointParameter, second.SelfserviceRemotePointParameter);
                Assert.Equal(first.SelfserviceRemotePointParameter.GetHashCode(), second.SelfserviceRemotePointParameter.GetHashCode());
            }
        }

        [Fact]
        public void CanSensorCloneHasItsOwnCopyOfTheWarnValve()
        {
            var canNode = new CanNode(1) { BusId = 7 };
            var warn = new Valve(canNode, 3) { Name = "Warnlampe", Type = ValveTypeEnum.SIGNALING_OUTPUT };
            var sensor = new CanSensor(canNode, 1, SensorTypeEnum.PRESSURE_HU_505_4);
            sensor.SetWarnSignValve(warn);

            CanSensor clone = CanSensor.Clone(sensor);

            Assert.Equal(warn, clone.WarnSignValve);
            Assert.NotSame(warn, clone.WarnSignValve);
            Assert.Same(SysPlaceholder.NoSignalOutput, clone.ErrorSignValve);
        }

        [Fact]
        public void ValveUpdateFromAValveWithoutAutomaticReverseKeepsItsOwn()
        {
            var pump = new Valve(1, 5) { Name = "Pumpe", Type = ValveTypeEnum.PUMP };
            pump.AutomaticReverse = new CanNodeObject(1, 9, ObjectIndexEnum.AUTOMATIC_REVERSE, 5, 20, 1, "");
            var source = new Valve(1, 5) { Name = "Pumpe Keller", Type = ValveTypeEnum.PUMP };

            pump.Update(source);

            Assert.Equal("Pumpe Keller", pump.Name);
            Assert.Equal(20, pump.AutomaticReverse.Value);
        }

        [Fact]
        public void ValveOfAMutualMixPairIsNotDuplicated()
        {
            string file = TestModuleFile.Create("m2-mixpaar", 2);
            DataLoader loader = TestModuleFile.Open(file, 1);
            var canNode = new CanNode(1) { BusId = 12 };
            var first = new Valve(canNode, 1) { Id = 101, Type = ValveTypeEnum.MIX };
            var second = new Valve(canNode, 2) { Id = 102, Type = ValveTypeEnum.MIX };
            first.GetModuleDomainState().SetUsabilityMulti();
            second.GetModuleDomainState().SetUsabilityMulti();
            first.SetMixPartner(second);
            second.SetMixPartner(first);
            var messages = new TaltanorMessageContainer("Duplizieren von Valve");

            Assert.Null(DuplicateManager.Instance.CreateDuplicate(first, 2, messages));
            Assert.True(messages.HasError());
            Assert.Empty(loader.GetValveCtl().GetReservoir().GetSmartProducts(2).Where(x => x.BusId == 12));
        }
    }
}
