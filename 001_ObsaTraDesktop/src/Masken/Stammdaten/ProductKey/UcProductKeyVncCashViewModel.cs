/*
 * Edits a key's VNC connection (description, IP, port and password) through four text fields.
 * Loading fetches the connection with GetVncConnection(true) and copies it into the fields.
 * SaveData writes the fields back into that same object and hands it to Key.SetVncConnection. vnc
 * is assigned only in SetAssemblyData, so that must run before TypFelderVerfolgen or SaveData.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using ObsaTra.Model.Data;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcProductKeyVncCashViewModel : ProductKeyEditorBasis
    {
        private KeyVncConnection vnc;
        public string LblDescription => Ausgabetexte.Description;
        public string LblIp => Ausgabetexte.IpAdresse;
        public string LblPort => Ausgabetexte.Port;
        public string LblPassword => Ausgabetexte.Password;

        [ObservableProperty]
        private string _edtDescription;

        [ObservableProperty]
        private string _edtIP;

        [ObservableProperty]
        private string _edtPort;

        [ObservableProperty]
        private string _edtPassword;

        public UcProductKeyVncCashViewModel(ProductKeyHelper helper)
        {
            SetData(helper);
        }

        protected override void SetAssemblyData()
        {
            vnc = Key.GetVncConnection(true);

            // Relevante Felder befüllen
            EdtDescription = vnc.Description;
            EdtIP = vnc.IP;
            EdtPort = vnc.Port.ToString();
            EdtPassword = vnc.Password;
        }

        public override void ApplyStateToView()
        {
            base.ApplyStateToView();
            // Clears the image after the base has applied its state, so any image the base set is
            // dropped.
            PbArticleImage = null;
        }

        protected override void TypFelderVerfolgen()
        {
            // These snapshot the values loaded at the time of the call.
            string data1 = vnc.Description;
            string data2 = vnc.IP;
            string data3 = vnc.Port.ToString();
            string data4 = vnc.Password;

            // Each tracker yields the field's current text, whether or not it matches the
            // snapshot.
            Verfolge("lblDescription", () => EdtDescription == data1 ? data1 : EdtDescription );
            Verfolge("lblIp",          () => EdtIP == data2 ? data2 : EdtIP                  );
            Verfolge("lblPort",        () => EdtPort == data3 ? data3 : EdtPort              );
            Verfolge("lblPassword",    () => EdtPassword == data4 ? data4 : EdtPassword      );
        }

        public override bool SaveData()
        {
            vnc.Description = EdtDescription;
            vnc.IP          = EdtIP;
            // Port text that does not parse is stored as 0, so "59o0" gives 0. No range check is
            // made.
            vnc.Port        = int.TryParse(EdtPort, out int port) ? port : 0;
            vnc.Password    = EdtPassword;

            Key.SetVncConnection(vnc);

            // Reports success in every case.
            return true;
        }
    }
}
