using ObsaTra.DataManager;
using ObsaTra.Model;
using ObsaTra.Model.Tools;
using ObsaTra.Model.Validater;

namespace ObsaTra.Tests.Desktop
{
    /// <summary>
    /// The system images that ship with the program (Images/SA16, Images/SA21 of the program folder).
    /// </summary>
    public class R3_SystembilderTests
    {
        [Fact]
        public void NewFile_FromTheAssistant_HoldsTheSystemImagesOfItsPlatform_AndNoneIsMissing()
        {
            // The assistant's platform is SSA21 unless another is chosen.
            DataLoader loader = TestModuleFile.Open(TestModuleFile.Create("r3systembilder"));

            foreach ((ImageType typ, string datei) in new[] { (ImageType.BACKGROUND_IMAGE, "background"), (ImageType.SCREENSAVER_LOGO, "screensaver_logo"), (ImageType.HEADER_LOGO, "header_logo") })
                Assert.Equal(File.ReadAllBytes(Path.Combine(Util.GetTaltanorPgmFolder(), "Images", "SA21", "SA21_" + datei + ".png")),
                    Base64ImageText.ToPngBytes(loader.GetSmartImageCtl().GetSharedSystemImage(typ)?.Image));
            Assert.Equal("", new SystemImageValidator().Validate(DataLoaderFactory.Instance.GetActiveModuleNr()).GetMessageStringAllType());
        }
    }
}
