/*
 * A reusable Avalonia tile control that exposes two boolean flags and up to three text lines as
 * styled properties, so XAML can bind or style them. The HatZeile properties are derived from the
 * matching line on every read; this class raises no change notification for them itself.
 */
using Avalonia;
using Avalonia.Controls;

namespace ObsaTra.Desktop.Masken.SystemComponents
{
    public partial class DomaenenKachel : UserControl
    {
        /// <summary>
        /// Registered without a default value, so this and IstAktiv start as false.
        /// </summary>
        public static readonly StyledProperty<bool> CyanProperty =
            AvaloniaProperty.Register<DomaenenKachel, bool>(nameof(Cyan));

        public static readonly StyledProperty<bool> IstAktivProperty =
            AvaloniaProperty.Register<DomaenenKachel, bool>(nameof(IstAktiv));

        /// <summary>
        /// A string styled property registered without a default starts as null, which HatZeile1
        /// treats the same as an empty string.
        /// </summary>
        public static readonly StyledProperty<string> Zeile1Property =
            AvaloniaProperty.Register<DomaenenKachel, string>(nameof(Zeile1));

        public static readonly StyledProperty<string> Zeile2Property =
            AvaloniaProperty.Register<DomaenenKachel, string>(nameof(Zeile2));

        public static readonly StyledProperty<string> Zeile3Property =
            AvaloniaProperty.Register<DomaenenKachel, string>(nameof(Zeile3));

        public DomaenenKachel()
        {
            InitializeComponent();
        }

        public bool Cyan
        {
            get => GetValue(CyanProperty);
            set => SetValue(CyanProperty, value);
        }

        public bool IstAktiv
        {
            get => GetValue(IstAktivProperty);
            set => SetValue(IstAktivProperty, value);
        }

        public string Zeile1
        {
            get => GetValue(Zeile1Property);
            set => SetValue(Zeile1Property, value);
        }

        /// <summary>
        /// For example, Zeile1 = "" gives false, but Zeile1 = " " gives true, because IsNullOrEmpty
        /// does not ignore whitespace.
        /// </summary>
        public bool HatZeile1 => !string.IsNullOrEmpty(Zeile1);

        public string Zeile2
        {
            get => GetValue(Zeile2Property);
            set => SetValue(Zeile2Property, value);
        }

        public bool HatZeile2 => !string.IsNullOrEmpty(Zeile2);

        public string Zeile3
        {
            get => GetValue(Zeile3Property);
            set => SetValue(Zeile3Property, value);
        }

        public bool HatZeile3 => !string.IsNullOrEmpty(Zeile3);
    }
}
