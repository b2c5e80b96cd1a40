/*
 * Draws one key tile and lets the user drag it onto another tile. Render reads the
 * TastenDarstellung and calls StilSetzen to set per-style layout fields from the rendering code.
 * It then draws a rounded frame, the text and image for that style, the corner texts, and finally
 * the symbols. The position helpers read those layout fields, so they give correct values only
 * after StilSetzen has run in the current Render. A left press records a point, and moving more
 * than 4 pixels from it starts a drag that carries the tile's Key under ZiehFormat. A drop raises
 * TasteAbgelegt only for a different key of the same module number, and the subscriber performs
 * the swap or copy.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Globalization;
using System.Linq;
using Key = ObsaTra.Model.Data.Key;

namespace ObsaTra.Desktop.Masken.Stammdaten.Tasten
{
	/// <summary>
	/// Die Tastenkachel. Fester Rahmen, keine Randüberlappung.
	///
	/// Gezogen wird nach dem Prinzip der alten Maske: eine Kachel ist sich nur ihres
	/// eigenen Inhalts sicher; wer wohin oder wie tauscht, entscheidet die Maske. Sie
	/// reicht die losgelassene Taste aufwärts und überlässt das Tauschen der Maske.
	/// </summary>
	public class TastenKachel : Control
	{
		/// <summary>Drei Pixel Rand ringsum.</summary>
		private const int Rand = 3;

		/// <summary>Editmodus: der Rand entfällt, die Kachel liegt voll im Gitterfeld.</summary>
		public bool EditorModus { get; set; }

		/// <summary>
		/// A styled property, so the AffectsRender call in the static constructor repaints the tile
		/// whenever a new presentation is assigned.
		/// </summary>
		public static readonly StyledProperty<TastenDarstellung?> DarstellungProperty =
			AvaloniaProperty.Register<TastenKachel, TastenDarstellung?>(nameof(Darstellung));

		/// <summary>
		/// The key under which drag data carries the Key. ZiehenStarten writes it and GezogeneTaste
		/// reads it, so only drags that store a Key under this key are recognised on drop.
		/// </summary>
		public const string ZiehFormat = "taltanor-taste";

		/// <summary>
		/// Side length of the square that SymbolRechteck gives each symbol, for both drawing and
		/// tooltip hit testing.
		/// </summary>
		private const int SymbolGroesse = 24; // 24 Pixel

		/// <summary>Platz, den die Symbole am Rand freihalten.</summary>
		private const int SymbolRaum = 30;

		/// <summary>
		/// Editor background while hovered. It loses to EditorFokus when IstAktiv is set.
		/// </summary>
		private static readonly Color EditorGrau = Color.FromRgb(177, 177, 177);
		/// <summary>
		/// Editor background of the active tile. It is checked before hover.
		/// </summary>
		private static readonly Color EditorFokus = Color.FromRgb(175, 194, 214);

		public TastenDarstellung? Darstellung
		{
			get => GetValue(DarstellungProperty);
			set => SetValue(DarstellungProperty, value);
		}

		/// <summary>Die angeklickte Taste – stehendes Hellblau.</summary>
		public bool IstAktiv { get; set; }
		/// <summary>
		/// Set on pointer enter and exit. It selects the hover colours and the 5-pixel border.
		/// </summary>
		private bool hover;

		/// <summary>Punkt, an dem die linke Maustaste gedrückt wurde, solange ein Ziehen beginnen kann.</summary>
		private Point? druckPunkt;

		/// <summary>Schriftgröße in Punkt für Darstellungen ohne feste Größe.</summary>
		public double Dsp2800Punkt { get; set; } = 8;

		/// <summary>
		/// Base text inset. StilSetzen takes one pixel off it for TB, SB and H.
		/// </summary>
		private const int TextEdge5 = 5;
		/// <summary>8 Punkt in Pixeln.</summary>
		private const double Pt8 = 10.666666666666666;

		/// <summary>
		/// Set by StilSetzen on every Render: 4 for TB, SB and H, otherwise 5.
		/// </summary>
		private int textEdge; //5
		/// <summary>
		/// Gap that DreiZeilen leaves between lines: 6 for SB, 8 for H, otherwise 4.
		/// </summary>
		private int lineSpacing; // 4
		/// <summary>
		/// 20 only for IH. It shortens the frame and lifts every bottom-anchored position (L3, R3)
		/// by the same amount.
		/// </summary>
		private int reduceHeight; // 0

		/// <summary>
		/// Hält die Darstellung Platz für Symbole frei? In „IH" nicht.
		/// </summary>
		private bool symboleDerDarstellung;

		/// <summary>
		/// Runs once for the type, so every tile repaints when DarstellungProperty changes.
		/// </summary>
		static TastenKachel()
		{
			AffectsRender<TastenKachel>(DarstellungProperty);
		}

		/// <summary>
		/// The drag handlers listen for both Direct and Bubble routing, so they catch events raised
		/// on the tile itself and on any child.
		/// </summary>
		public TastenKachel()
		{
			Cursor = new Cursor(StandardCursorType.Hand);
			AddHandler(DragDrop.DragOverEvent, ZiehenUeber, RoutingStrategies.Direct | RoutingStrategies.Bubble);
			AddHandler(DragDrop.DropEvent, Abgelegt, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		}

		/// <summary>
		/// Tastenziehen ist eine Sonderfunktion. Abgelegt wird zwischen Tasten desselben
		/// Moduls.
		/// </summary>
		public bool ZiehenErlaubt
		{
			// The attached AllowDrop flag controls both sides: OnPointerPressed checks it before a
			// drag can start, and the drag events reach the tile only while it is set.
			get => DragDrop.GetAllowDrop(this);
			set => DragDrop.SetAllowDrop(this, value);
		}

		/// <summary>Mit der gezogenen Taste, der Zielkachel, Kopieren?</summary>
		public event Action<Key, TastenKachel, bool>? TasteAbgelegt;

		/// <summary>Die gezogene Taste an der Kachel, an der der Ziehvorgang begann.</summary>
		public static Key? GezogeneTaste(DragEventArgs e) =>
			e.Data.Contains(ZiehFormat) ? e.Data.Get(ZiehFormat) as Key : null;

		/// <summary>
		/// Records the press point only for a single left click while dragging is allowed. A double
		/// click or any other press clears it, so no drag follows.
		/// </summary>
		protected override void OnPointerPressed(PointerPressedEventArgs e)
		{
			base.OnPointerPressed(e);
			var punkt = e.GetCurrentPoint(this);
			druckPunkt = ZiehenErlaubt && punkt.Properties.IsLeftButtonPressed && e.ClickCount == 1
				? punkt.Position
				: null;
		}

		/// <summary>
		/// Clearing the point on release stops later moves without a pressed button from starting a
		/// drag.
		/// </summary>
		protected override void OnPointerReleased(PointerReleasedEventArgs e)
		{
			base.OnPointerReleased(e);
			druckPunkt = null;
		}

		/// <summary>
		/// Clears druckPunkt first so moves during the drag cannot start a second one. The
		/// null-forgiving access relies on OnPointerMoved having checked that Darstellung and its
		/// Key are not null.
		/// </summary>
		private async void ZiehenStarten(PointerEventArgs e)
		{
			druckPunkt = null;
			var daten = new DataObject();
			daten.Set(ZiehFormat, Darstellung!.Key);
			await DragDrop.DoDragDrop(e, daten, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
		}

		/// <summary>
		/// Offers Move, or Copy while Ctrl is held, only when the dragged key and this tile's key
		/// share a module number; otherwise it offers None. Marking the event handled keeps parent
		/// handlers from overriding the effect.
		/// </summary>
		private void ZiehenUeber(object? sender, DragEventArgs e)
		{
			var gezogen = GezogeneTaste(e);
			e.DragEffects = gezogen != null && Darstellung?.Key != null
							&& gezogen.ModuleNr == Darstellung.Key.ModuleNr
				? e.KeyModifiers.HasFlag(KeyModifiers.Control) ? DragDropEffects.Copy : DragDropEffects.Move
				: DragDropEffects.None;
			e.Handled = true;
		}

		/// <summary>
		/// Also requires the ids to differ, so dropping a tile on itself raises nothing.
		/// Subscribers get a clone of the dragged key, this tile as the target, and true as the
		/// third argument when Ctrl was held.
		/// </summary>
		private void Abgelegt(object? sender, DragEventArgs e)
		{
			e.Handled = true;
			var gezogen = GezogeneTaste(e);
			var ziel = Darstellung?.Key;
			if (gezogen != null && ziel != null
					&& gezogen.ModuleNr == ziel.ModuleNr && gezogen.Id != ziel.Id)
				TasteAbgelegt?.Invoke(Key.Clone(gezogen), this,
									  e.KeyModifiers.HasFlag(KeyModifiers.Control));
		}

		/// <summary>
		/// Repaints so the hover colour and the thicker border appear.
		/// </summary>
		protected override void OnPointerEntered(PointerEventArgs e)
		{
			base.OnPointerEntered(e);
			hover = true;
			InvalidateVisual();
		}

		/// <summary>
		/// Repaints to drop the hover look.
		/// </summary>
		protected override void OnPointerExited(PointerEventArgs e)
		{
			base.OnPointerExited(e);
			hover = false;
			InvalidateVisual();
		}

		/// <summary>
		/// The drag threshold is the sum of the X and Y distances: moving 3 right and 2 down gives
		/// 5, which exceeds 4 and starts the drag. That path returns without updating the tooltip.
		/// </summary>
		protected override void OnPointerMoved(PointerEventArgs e)
		{
			base.OnPointerMoved(e);
			var p = e.GetPosition(this);
			if (druckPunkt is { } start
				&& Math.Abs(p.X - start.X) + Math.Abs(p.Y - start.Y) > 4
				&& Darstellung?.Key != null)
			{
				ZiehenStarten(e);
				return;
			}
			// Der Tooltip folgt dem Mauszeiger: über einer Symbolfläche den des Symbols,
			// sonst den der Kachel.
			var symbol = Darstellung?.Symbole
				.FirstOrDefault(s => SichtbarIn(s) && SymbolRechteck(s).Contains(p));
			// Falls back to the tile tooltip when no visible symbol is under the pointer or the
			// symbol's tooltip is null.
			ToolTip.SetTip(this, symbol?.Tooltip ?? Darstellung?.Tooltip);
		}

		private static Typeface Schrift(bool fett) =>
			new Typeface(FontFamily.Default, weight: fett ? FontWeight.Bold : FontWeight.Normal);

		/// <summary>
		/// A null text is drawn as an empty string.
		/// </summary>
		private FormattedText Text(string text, double groesse, bool fett, IBrush farbe) =>
			new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
							  Schrift(fett), groesse, farbe);

		/// <summary>Hintergrund hinter der Kachel.</summary>
		public IBrush? Hintergrund { get; set; }

		/// <summary>
		/// Example: for "SB" it sets textEdge 4, lineSpacing 6, reduceHeight 0 and symbol space on.
		/// For "IH" it sets 5, 4, 20 and symbol space off.
		/// </summary>
		private void StilSetzen(string rendering)
		{
			textEdge = rendering is "TB" or "SB" or "H" ? TextEdge5 - 1 : TextEdge5;
			lineSpacing = rendering == "SB" ? 6 : rendering == "H" ? 8 : 4;
			reduceHeight = rendering == "IH" ? 20 : 0;
			symboleDerDarstellung = rendering != "IH";
		}

		// ----- Maße -----

		/// <summary>Rand ringsum, im Editmodus fällt er.</summary>
		private int B => EditorModus ? 0 : Rand;

		/// <summary>Innenabstand bei Symbolen, im Editfeld fällt er.</summary>
		private int KS => symboleDerDarstellung && !EditorModus ? SymbolRaum : 0;

		/// <summary>
		/// Returns 0 without a presentation, so the position helpers still work.
		/// </summary>
		private int Pad => Darstellung?.Padding ?? 0;

		/// <summary>
		/// Draws nothing until a presentation is set.
		/// </summary>
		public override void Render(DrawingContext ctx)
		{
			var d = Darstellung;
			if (d == null) return;

			double w = Bounds.Width;
			double h = Bounds.Height;

			if (Hintergrund != null)
				ctx.FillRectangle(Hintergrund, new Rect(0, 0, w, h));

			// A new entry always uses "S". A null rendering becomes "" and falls through to the
			// default layout.
			string rendering = d.IstNeuanlage ? "S" : d.Rendering ?? "";
			StilSetzen(rendering);

			int padding = d.Padding;
			// Inset by the padding plus half a pixel so the frame's edge lines up with the pixel
			// grid. Example: w 100 and padding 2 give x 2.5 and width 95. The size is at least 1,
			// and the corner radius is 15.
			var rect = new RectangleGeometry(
				new Rect(padding + 0.5, padding + 0.5,
						 Math.Max(1, w - 2 * padding - 1), Math.Max(1, h - 2 * padding - 1 - reduceHeight)),
				15, 15);

			IBrush hintergrund;
			Pen rahmen;
			// The editor look uses flat colours and a 1-pixel border that turns white on hover.
			if (EditorModus)
			{
				hintergrund = new SolidColorBrush(IstAktiv ? EditorFokus : hover ? EditorGrau : d.FarbeStart);
				rahmen = new Pen(hover ? Brushes.White : Brushes.Black, 1);
			}
			else
			{
				// With an end colour the fill is a left-to-right gradient, and FarbeHover is not
				// used.
				if (d.FarbeEnde is { } rand)
				{
					var verlauf = new LinearGradientBrush
					{
						StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
						EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
					};
					verlauf.GradientStops.Add(new GradientStop(d.FarbeStart, 0));
					verlauf.GradientStops.Add(new GradientStop(rand, 1));
					hintergrund = verlauf;
				}
				else
				{
					hintergrund = new SolidColorBrush(hover || IstAktiv ? d.FarbeHover : d.FarbeStart);
				}
				rahmen = new Pen(Brushes.White, hover ? 5 : 3); // drei, beim Überfahren fünf
			}
			ctx.DrawGeometry(hintergrund, rahmen, rect);
			var farbe = new SolidColorBrush(EditorModus ? Colors.Black : d.FarbeText);

			var t = d.Haupttext;

			// Example: h 60 and a text 14 high place the middle line at y 23.
			if (d.IstNeuanlage)
			{
				// Neuanlage: nur die mittlere Zeile, fett und genau mittig.
				Mittig(ctx, t[2], (h - Text(t[2], Pt8, true, farbe).Height) / 2, Pt8, true, farbe);
				return;
			}

			// These styles use a fixed 8 pt; the others convert Dsp2800Punkt to pixels (8 pt × 96
			// / 72 ≈ 10.67).
			bool qt5 = rendering is "TB" or "SB" or "LR" or "3T" or "2T"
				or "I3" or "I2" or "IH" or "R2" or "H" or "I";
			double groesse = qt5 ? Pt8 : Dsp2800Punkt * 96 / 72;

			switch (rendering)
			{
				// The image is at most half the tile and centred. t[1] goes bottom left,
				// positioned with t[3]'s height, and t[3] goes bottom right, pulled 20 pixels
				// inward.
				case "TB":
					ZeichneBild(ctx, d, w, h, 0.5, 2);
					if (!string.IsNullOrEmpty(t[1]))
					{
						var p = L3(Hoehe(t[3], groesse));
						ctx.DrawText(Text(t[1], groesse, true, farbe),
									 new Point(p.X + 5, p.Y - Hoehe(t[1], groesse) / 2 - 4));
					}
					if (!string.IsNullOrEmpty(t[3]))
					{
						var unten = Text(t[3], groesse, true, farbe);
						var p = R3(unten.Width, unten.Height);
						ctx.DrawText(unten, new Point(p.X - 20, p.Y - unten.Height / 2 - 4));
					}
					break;

				// The image is at most 0.3 of the tile, placed a third of the free height from the
				// top. The lines are shifted 30 pixels down (2 × 15) to sit below it.
				case "SB":
					ZeichneBild(ctx, d, w, h, 0.3, 3);
					DreiZeilen(ctx, t, groesse, farbe, 2);
					break;

				case "H":
					DreiZeilen(ctx, t, groesse, farbe, 0);
					break;

				// t[1] sits just above and t[2] just below the vertical middle on the left; t[3]
				// is centred on the right edge.
				case "LR":
				{
					double th = Hoehe(t[3], groesse);
					var mitte = L2(th);
					if (!string.IsNullOrEmpty(t[1]))
						ctx.DrawText(Text(t[1], groesse, true, farbe),
									 new Point(mitte.X, mitte.Y - Hoehe(t[1], groesse) / 2 - 4));
					if (!string.IsNullOrEmpty(t[2]))
						ctx.DrawText(Text(t[2], groesse, true, farbe),
									 new Point(mitte.X, mitte.Y + Hoehe(t[2], groesse) / 2 + 4));
					if (!string.IsNullOrEmpty(t[3]))
					{
						var rechts = Text(t[3], groesse, true, farbe);
						var p = R2(rechts.Width, rechts.Height);
						ctx.DrawText(rechts, new Point(p.X, p.Y - rechts.Height / 2 - 4));
					}
					break;
				}
				// Like TB, but both texts are lifted by the symbol space KS, and t[1] is also
				// moved left by it.
				case "I":
				{
					ZeichneBild(ctx, d, w, h, 0.5, 2);
					if (!string.IsNullOrEmpty(t[1]))
					{
						var unten = L3(Hoehe(t[1], groesse));
						ctx.DrawText(Text(t[1], groesse, true, farbe), new Point(unten.X - KS, unten.Y - KS));
					}
					if (!string.IsNullOrEmpty(t[3]))
					{
						var oben = Text(t[3], groesse, true, farbe);
						var p = R3(oben.Width, oben.Height);
						ctx.DrawText(oben, new Point(p.X, p.Y - KS));
					}
					break;
				}
				// The three lines form a 48-pixel block. Example: h 100 gives y 26, then 45, then
				// 64, since each step is 15 + 4.
				case "3T":
				{
					double y3T = (h - 48) / 2;
					y3T = ZeileQt5(ctx, t[1], y3T, 15, 4, farbe);
					y3T = ZeileQt5(ctx, t[2], y3T, 15, 4, farbe);
					ZeileQt5(ctx, t[3], y3T, 10, 4, farbe);
					break;
				}
				// t[1] and t[2] are joined into one line, followed by t[3] 30 pixels lower.
				case "2T":
				{
					double y2T = (h - 50) / 2;
					y2T = ZeileQt5(ctx, Verbinde(t[1], t[2]), y2T, 26, 4, farbe);
					ZeileQt5(ctx, t[3], y2T, 20, 4, farbe);
					break;
				}
				case "I3":
				{
					int imageBorder = 4, textSpaceY = 33;
					double yI3 = BildQt5(ctx, d, w, h, imageBorder, textSpaceY);
					yI3 = ZeileQt5(ctx, t[3], yI3, 8, 3, farbe);
					yI3 = ZeileQt5(ctx, t[1], yI3, 8, 3, farbe);
					ZeileQt5(ctx, t[2], yI3, 8, 3, farbe);
					break;
				}
				case "I2":
				case "R2":
				{
					double yI2 = BildQt5(ctx, d, w, h, 3, 26);
					yI2 = ZeileQt5(ctx, t[3], yI2, 10, 3, farbe);
					ZeileQt5(ctx, Verbinde(t[1], t[2]), yI2, 10, 3, farbe);
					break;
				}
				// t[3] goes under the image, and the joined t[1] and t[2] are pinned 18 pixels
				// above the bottom.
				case "IH":
				{
					double yIH = BildQt5(ctx, d, w, h, 13, 28);
					ZeileQt5(ctx, t[3], yIH, 10, 4, farbe);
					ZeileQt5(ctx, Verbinde(t[1], t[2]), h - 10 - 8, 10, 4, farbe);
					break;
				}
				// Covers "S", "" and any unknown code.
				default:
					ZeichneStandard(ctx, t, groesse, farbe);
					break;
			}

			// Only the standard layouts use the configurable size for corner texts.
			double klein = rendering is "S" or "" ? Dsp2800Punkt * 96 / 72 : Pt8;
			// The top-left text moves inward by the symbol space KS as well as the border, inset
			// and padding.
			if (!string.IsNullOrEmpty(d.LinksOben))
				ctx.DrawText(Text(d.LinksOben, klein, false, farbe),
							 new Point(B + textEdge + padding + KS, B + textEdge + padding + 5));
			if (!string.IsNullOrEmpty(d.RechtsOben))
			{
				var ro = Text(d.RechtsOben, klein, false, farbe);
				ctx.DrawText(ro, new Point(w - ro.Width - B - textEdge - padding - KS, B + textEdge + padding + 5));
			}
			if (!string.IsNullOrEmpty(d.RechtsUnten))
			{
				var ru = Text(d.RechtsUnten, klein, false, farbe);
				// Anchored bottom right through R3, so reduceHeight lifts it too.
				ctx.DrawText(ru, R3(ru.Width, ru.Height));
			}

			// NACH dem Text, damit die Symbole obenauf liegen. Nicht im Editfeld.
			if (!EditorModus)
				foreach (var s in d.Symbole.Where(SichtbarIn))
					if (s.Bild != null)
						ctx.DrawImage(s.Bild, SymbolRechteck(s));
		}

		// Positionen: L links, R rechts; 2 senkrecht mittig, 3 unten.
		private Point L2(double th) => new Point(B + textEdge + Pad, (Bounds.Height - th) / 2);
		/// <summary>
		/// L3 adds KS to X but R3 does not, so only left-bottom text clears the symbol column.
		/// </summary>
		private Point L3(double th) => new Point(B + textEdge + Pad + KS, Bounds.Height - th - B - textEdge - Pad - reduceHeight);
		private Point R2(double tw, double th) => new Point(Bounds.Width - tw - B - textEdge - Pad - KS, (Bounds.Height - th) / 2);
		private Point R3(double tw, double th) => new Point(Bounds.Width - tw - B - textEdge - Pad, Bounds.Height - th - B - textEdge - Pad - reduceHeight);

		/// <summary>
		/// An empty text is measured as a space, so the result is one line's height and never zero.
		/// </summary>
		private double Hoehe(string text, double groesse) =>
			Text(string.IsNullOrEmpty(text) ? " " : text, groesse, true, Brushes.Black).Height;

		private void DreiZeilen(DrawingContext ctx, string[] t, double groesse, IBrush farbe, int m)
		{
			double offset = m * 15;
			for (int li = 1; li <= 3; li++)
			{
				if (string.IsNullOrEmpty(t[li])) continue;
				var ft = Text(t[li], groesse, true, farbe);
				double y = (Bounds.Height - ft.Height) / 2 + offset;
				if (li == 1) y -= ft.Height / 2 + lineSpacing;
				else if (li == 3) y += ft.Height / 2 + lineSpacing;
				ctx.DrawText(ft, new Point((Bounds.Width - ft.Width) / 2 + Pad, y));
			}
		}

		/// <summary>
		/// The factor is capped at 1, so images are never enlarged. Example: a 64×64 image with w
		/// 100, h 80 and share 0.5 gives min(50/64, 40/64) = 0.625, drawn 40×40 at (30, 20) when
		/// teilerY is 2.
		/// </summary>
		private static void ZeichneBild(DrawingContext ctx, TastenDarstellung d, double w, double h,
										double anteil, int teilerY)
		{
			if (d.Bild == null) return;
			double fw = d.Bild.PixelSize.Width, fh = d.Bild.PixelSize.Height;
			// Quotient aus ganzen Pixeln: ein Drittel von 58 rechnet 19,33, und mit ihm
			// wuchsen die Bilder 19 / 38 / 58 – einzeln fehlte der Rand, zusammen ging
			// die Kachel über.
			double faktor = Math.Min(1d, Math.Min(Math.Round(w * anteil) / fw, Math.Round(h * anteil) / fh));
			double zw = Math.Round(fw * faktor), zh = Math.Round(fh * faktor);
			ctx.DrawImage(d.Bild, new Rect(Math.Floor((w - zw) / 2), Math.Floor((h - zh) / teilerY), zw, zh));
		}

		/// <summary>
		/// The area subtracts the borders, the text space and twice KS. The image fills 90% of it
		/// and may be enlarged. It returns the image's bottom edge as the first text y, or floor(h
		/// / 2) without an image or usable area.
		/// </summary>
		private double BildQt5(DrawingContext ctx, TastenDarstellung d, double w, double h,
							   int imageBorder, int textSpaceY)
		{
			double areaW = w - 2 * imageBorder;
			double areaH = h - 2 * imageBorder - textSpaceY - 2 * KS;
			if (d.Bild == null || areaW <= 0 || areaH <= 0) return Math.Floor(h / 2);

			double fw = d.Bild.PixelSize.Width, fh = d.Bild.PixelSize.Height;
			double factor = Math.Min(areaW * 0.9 / fw, areaH * 0.9 / fh);
			double zw = Math.Round(fw * factor), zh = Math.Round(fh * factor);
			double x = Math.Floor((w - zw) / 2);
			double y = Math.Floor((areaH - zh) / 2) + KS + imageBorder;
			ctx.DrawImage(d.Bild, new Rect(x, y, zw, zh));
			return y + zh;
		}

		/// <summary>
		/// The top-left symbol appears from a width of 72, or always if AuchWennKlein is set; every
		/// other position needs a width of 120.
		/// </summary>
		private bool SichtbarIn(TastenSymbol s) =>
			s.PosX == 0 && s.PosY == 0 ? (s.AuchWennKlein || Bounds.Width >= 72)
									   : Bounds.Width >= 120;

		/// <summary>
		/// Die Fläche, auf der ein Symbol an seiner Position gezeichnet wird.
		/// </summary>
		private Rect SymbolRechteck(TastenSymbol s)
		{
			// Uses the padding of the current presentation, or 0 without one, matching Pad.
			int padding = Darstellung?.Padding ?? 0;
			double hoehe = Bounds.Height, breite = Bounds.Width;
			// Senkrecht: 6 Pixel unter dem oberen Rand, in der Mitte oder 6 Pixel über
			// dem unteren Rand; das Padding rückt nach.
			double y = s.PosY == 0 ? Rand + 3 + padding
				   : s.PosY == 1 ? (hoehe - 3 - SymbolGroesse) / 2
				   : hoehe - SymbolGroesse - 3 - 3 - padding;
			// A PosX above 10 means the right edge; otherwise symbols step 27 pixels from the
			// left. Example: PosX 1 with padding 0 gives x 33.
			return new Rect(s.PosX > 10 ? breite - SymbolGroesse - 3 - 5 - padding : Rand + 3 + 27 * s.PosX + padding,
							y, SymbolGroesse, SymbolGroesse);
		}

		/// <summary>
		/// Joins with a space only when both parts are non-empty, so no stray blank appears.
		/// </summary>
		private static string Verbinde(string a, string b) =>
			string.IsNullOrEmpty(a) ? b : string.IsNullOrEmpty(b) ? a : a + " " + b;

		/// <summary>
		/// Always uses 8 pt bold centred text and returns the y of the next line.
		/// </summary>
		private double ZeileQt5(DrawingContext ctx, string text, double y, int zeilenHoehe,
								int abstand, IBrush farbe)
		{
			Mittig(ctx, text, y, Pt8, true, farbe);
			return y + zeilenHoehe + abstand;
		}

		/// <summary>
		/// Centres on the full width without Pad, unlike DreiZeilen and ZeichneStandard.
		/// </summary>
		private void Mittig(DrawingContext ctx, string text, double y, double groesse, bool fett, IBrush farbe)
		{
			var ft = Text(text, groesse, fett, farbe);
			ctx.DrawText(ft, new Point((Bounds.Width - ft.Width) / 2, y));
		}

		/// <summary>
		/// Draws only t[1] and t[2]. Starting ±15 from the centre, they are pulled together by 15%
		/// of their gap. Example: equal heights give a gap of 30 and a pull of 4.5, so the lines
		/// end up at ±10.5.
		/// </summary>
		private void ZeichneStandard(DrawingContext ctx, string[] t, double groesse, IBrush farbe)
		{
			var oben = Text(t[1], groesse, true, farbe);
			var unten = Text(t[2], groesse, true, farbe);
			double h = Bounds.Height;
			double yOben = (h - oben.Height) / 2 - 15, yUnten = (h - unten.Height) / 2 + 15;
			double spalt = (yUnten - yOben) * 0.15;
			ctx.DrawText(oben, new Point((Bounds.Width - oben.Width) / 2 + Pad, yOben + spalt));
			ctx.DrawText(unten, new Point((Bounds.Width - unten.Width) / 2 + Pad, yUnten - spalt));
		}
	}
}
