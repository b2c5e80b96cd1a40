/*
 * Lets the user reorder recipe lines in a list by dragging. Pressing a row selects it through the
 * view model, and for step rows it also records the press point. Moving the pointer far enough
 * with the left button held starts a move drag that carries the row. A drop then passes the
 * dragged row and the row under the pointer to Verschieben.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Rendering.SceneGraph;
using System;
using System.Linq;

namespace ObsaTra.Desktop.Masken.Stammdaten.ProductKey
{
    public partial class UcListMixSequenceView : UserControl
    {
        /// <summary>
        /// Custom data key: the drag-over and drop handlers only react to payloads stored under it.
        /// </summary>
        private const string Format = "taltanor-rezeptzeile";
        public UcListMixSequenceView()
        {
            InitializeComponent();

            AddHandler(DragDrop.DragOverEvent, (_, e) =>
            {
                // nur dropfähig, wenn es sich um einen Rezeptschritt handelt
                e.DragEffects = e.Data.Contains(Format)
                        && e.Source is Avalonia.Controls.Control c
                        && c.DataContext is RezeptZeile z
                        && z.IstSchritt ? DragDropEffects.Move : DragDropEffects.None;
            });

            AddHandler(DragDrop.DropEvent, (_, e) =>
            {
                if (e.Data.Get(Format) is RezeptZeile von
                    && e.Source is Control c
                    && c.DataContext is RezeptZeile nach
                    && DataContext is UcListMixSequenceViewModel avm)
                {
                    avm.Verschieben(von, nach);
                }
            });
        }

        /// <summary>
        /// Press position of a step row, or null when no drag may start.
        /// </summary>
        private Point? druck;
        private void Zeile_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (sender is Control c && c.DataContext is RezeptZeile z && DataContext is UcListMixSequenceViewModel avm)
            {
                avm.WaehlenCommand.Execute(z);
                druck = z.IstSchritt ? e.GetPosition(c) : null;
            }
        }
        private async void Zeile_PointerMoved(object sender, PointerEventArgs e)
        {
            if (druck is Point v
                && sender is Control c
                && c.DataContext is RezeptZeile z
                && e.GetCurrentPoint(c).Properties.IsLeftButtonPressed)
            {
                var p = e.GetPosition(c);
                // The distance is the sum of the X and Y offsets. A press at (10,10) and a pointer
                // at (12,12) gives 4, so no drag starts yet.
                if (Math.Abs(p.X - v.X) + Math.Abs(p.Y - v.Y) < 5) return; // erst zum Ziehen, wenn ausreichend bewegt
                // Cleared before dragging, so one press starts at most one drag.
                druck = null;

                var liste = new DataObject();
                liste.Set(Format, z);
                await DragDrop.DoDragDrop(e, liste, DragDropEffects.Move);
            }
        }
    }
}
