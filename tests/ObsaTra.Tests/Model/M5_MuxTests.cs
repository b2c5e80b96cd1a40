using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Data;
using ObsaTra.Model.Mux;

namespace ObsaTra.Tests.Model
{
    /// <summary>
    /// Rules of the multiplexer that decide what goes to the device.
    /// </summary>
    public class M5_MuxTests
    {
        [Fact]
        public void UploadGateFollowsTheCheckResultAndTheLoginLevel()
        {
            // A clean check always passes, a serious error always blocks.
            Assert.Equal(UploadGate.Allowed, MuxUpload.GetUploadGate(false, false, TaltanorUserLevel.CUSTOMER));
            Assert.Equal(UploadGate.Blocked, MuxUpload.GetUploadGate(true, true, TaltanorUserLevel.DEVELOPMENT));
            // A minor error may be confirmed by a technician or above, never by a customer.
            Assert.Equal(UploadGate.AllowedWithConfirm, MuxUpload.GetUploadGate(true, false, TaltanorUserLevel.TECHNICIAN));
            Assert.Equal(UploadGate.Blocked, MuxUpload.GetUploadGate(true, false, TaltanorUserLevel.CUSTOMER));
        }

        [Fact]
        public void BonParserProfileOfACashTakesTheFixedPresetsOfItsProtocol()
        {
            Dictionary<string, string> standard = MuxCash.GetBonParserDefaultProfile(CashEntryProtocolEnum.PARSER_OBSATRA);
            Dictionary<string, string> sinfony = MuxCash.GetBonParserDefaultProfile(CashEntryProtocolEnum.PARSER_SINFONY_II);

            // The values go to the device as the numbers the cash mask shows.
            Assert.Equal("2", standard["ArticleSeparatorMode"]);
            Assert.Equal("2", standard["ArticleLines"]);
            Assert.Equal(("----", "===="), (standard["ArticleListStart"], standard["ArticleListEnd"]));
            Assert.Equal("3", sinfony["ArticleSeparatorMode"]);
            Assert.Equal("3", sinfony["ArticleLines"]);
            Assert.Equal(("====", "----"), (sinfony["ArticleListStart"], sinfony["ArticleListEnd"]));
            Assert.Equal(standard.Keys.OrderBy(k => k), sinfony.Keys.OrderBy(k => k));
            Assert.Empty(MuxCash.GetBonParserFixedPresets(CashEntryProtocolEnum.PARSER_OBSATRA));
        }

        [Fact]
        public void DefaultRendererDependsOnThePageKind()
        {
            Assert.Equal("2T", MuxUltraLightRenderer.GetDefaultRendererName(UltraLightPageEnum.KREDIT, true));
            Assert.Equal("2T", MuxUltraLightRenderer.GetDefaultRendererName(UltraLightPageEnum.POOL_ADDITIONAL, false));
            Assert.Equal("IH", MuxUltraLightRenderer.GetDefaultRendererName(UltraLightPageEnum.KEY, true));
            Assert.Equal("3T", MuxUltraLightRenderer.GetDefaultRendererName(UltraLightPageEnum.KEY_EXPLECITE, false));
            Assert.Equal("3T", MuxUltraLightRenderer.GetDefaultRendererName(UltraLightPageEnum.PORTIONIERER, true));
            // Without Qt5 any renderer is allowed; with Qt5 a pool page offers the image renderers.
            Assert.Null(MuxUltraLightRenderer.GetAllowedRendererNames(UltraLightPageEnum.POOL, false));
            Assert.Equal(new[] { "2T", "I2", "IH" }, MuxUltraLightRenderer.GetAllowedRendererNames(UltraLightPageEnum.POOL, true));
        }

        [Fact]
        public void SerialPortOfADevice_IsReadBackFromTheModuleFileAsTheSamePort()
        {
            string file = TestModuleFile.Create("m5ports");
            DataLoader loader = TestModuleFile.Open(file);
            short moduleNr = DataLoaderFactory.Instance.GetActiveModuleNr();
            SerialInterfacePortEnum[] ports = { SerialInterfacePortEnum.COM2, SerialInterfacePortEnum.canD0,
                SerialInterfacePortEnum.D1, SerialInterfacePortEnum.USB0, SerialInterfacePortEnum.USB1 };
            foreach (SerialInterfacePortEnum port in ports)
            {
                // The onboard port is stored as it is, every other port without the CAN offset.
                InterfaceBaseTypeEnum type = port == SerialInterfacePortEnum.COM2 ? InterfaceBaseTypeEnum.SERIAL_ONBOARD : InterfaceBaseTypeEnum.SERIAL_CAN_DEVICE;
                Device device = new Device(moduleNr) { Description = port.ToString() };
                device.SetSerialInterface(SerialInterface.CreateDefault(moduleNr, type, (int)port));
                Assert.True(loader.GetDeviceCtl().SaveWithSerialInterface(device, true));
            }

            Assert.True(DataLoaderFactory.Instance.PackActTempDataBase());
            List<Device> read = TestModuleFile.Open(file).GetDeviceCtl().GetReservoir().GetSmartProducts(moduleNr);
            Assert.Equal(ports, ports.Select(p => read.Single(d => d.Description == p.ToString()).SerialInterface.GetSerialInterfacePortEnum()));
        }
    }
}
