/*
 * Builds a tappable list of day entries from a caller-supplied list and lets the user toggle each
 * day's IsSeleccionado flag. The constructor stores the list and loads the XAML. FillList then
 * turns every item into a row appended to lstViewFechas. Each row carries its item as
 * BindingContext and shows a selection mark only while the item is selected. Row taps flip the
 * flag and the mark together, while OnItemTapped flips the flag and reports the item through
 * ActionItemTapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaTix.VO;
using Xamarin.Forms;

using ZenlaTix.VO.AutoCompartido;

namespace ZenlaTix.Pages.AutoCompartido
{	public partial class AutoCompartidoDiasListPage : ContentPage
    {
        /// <summary>
        /// Optional callback run by OnItemTapped after it flips an item's flag; its bool result is
        /// ignored, and the row taps wired in CreateFechaRow never call it.
        /// </summary>
        public Func<object, bool> ActionItemTapped { get; set; }

        /// <summary>
        /// The list passed to the constructor, kept as the same reference; FillList walks it once,
        /// so items added afterwards get no row.
        /// </summary>
        List<AutoCompartidoDiaVO> items;

        public AutoCompartidoDiasListPage (List<AutoCompartidoDiaVO> dias)
		{
            // Stored before FillList runs, since FillList needs it; a null list makes the foreach
            // in FillList throw.
            this.items = dias;
            InitializeComponent ();

            // Runs after InitializeComponent because the rows are added to lstViewFechas, which
            // InitializeComponent sets up from the XAML.
            this.FillList();
		}

        /// <summary>
        /// Handler for an item-tap event: it toggles the tapped item's flag, then passes the item
        /// to ActionItemTapped if one is set. The cast throws if the tapped item is not an
        /// AutoCompartidoDiaVO.
        /// </summary>
        void OnItemTapped(Object sender, ItemTappedEventArgs e)
        {
            AutoCompartidoDiaVO temp = (AutoCompartidoDiaVO)e.Item;
            temp.IsSeleccionado = !temp.IsSeleccionado;

            if (this.ActionItemTapped != null)
                this.ActionItemTapped(temp);
        }



		/// <summary>
		/// Closes this page: when the navigation stack has a first page, the top page is popped.
		/// Selections are neither read nor sent here.
		/// </summary>
		async void OnAceptarButtonClicked(object sender, System.EventArgs e)
		{
            if (this.Navigation.NavigationStack.FirstOrDefault() != null) 
			{
				await this.Navigation.PopAsync();
			}

		}

        private void FillList()
        {
            // One row per item, in list order; an empty list leaves lstViewFechas with no rows and
            // no leading BoxView.
            foreach (AutoCompartidoDiaVO temp in this.items)
            {
                this.CreateFechaRow(temp);
            }
        }

        /// <summary>
        /// Row layout: fila (vertical) holds _stackGeneral and a trailing BoxView, and
        /// _stackGeneral puts the description on the left and the selection grid on the right.
        /// </summary>
        private void CreateFechaRow(AutoCompartidoDiaVO entidad)
        {


            var fila = new StackLayout()
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            StackLayout _stackGeneral = new StackLayout()
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout _stackVirtual = new StackLayout()
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            StackLayout _stackInformacionViaje = new StackLayout()
            {
                Padding = new Thickness(10),
                Orientation = StackOrientation.Horizontal,
            };

            var encabezado = new Label()
            {
                Text = entidad.Descripcion,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
            };

            var grid = new Grid()
            {
                Padding = new Thickness(0, 0, 5, 0),
            };

            // The two labels share the grid's single cell, so the white 17-point glyph is drawn on
            // top of this 30-point glyph.
            var _lblIconoSeleccion = new Label()
            {
                Text = Convert.ToString('\uF111'),
                FontFamily = "FontAwesome",
                HorizontalTextAlignment = TextAlignment.Center,
                Opacity = 1,
                FontSize = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // Set as a dynamic resource, so the colour follows later changes to AccentColor in the
            // resource dictionaries.
            _lblIconoSeleccion.SetDynamicResource(Label.TextColorProperty, "AccentColor");

			var _lblIconoSeleccionInterno = new Label()
			{
                Text = Convert.ToString('\uF00C'),
				FontFamily = "FontAwesome",
				HorizontalTextAlignment = TextAlignment.Center,
				Opacity = 1,
				FontSize = 17,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.White,
			};


			grid.Children.Add(_lblIconoSeleccion);
            // The grid then starts hidden or shown to match the item's current flag, so items that
            // arrive already selected show the mark.
            grid.Children.Add(_lblIconoSeleccionInterno);

            ///visivilidad
            grid.IsVisible = entidad.IsSeleccionado;


            var tapGestureRecognizer = new TapGestureRecognizer();
            // Nothing reads this parameter. The Tapped handler takes the row
            // from sender instead.
            tapGestureRecognizer.CommandParameter = fila;
            tapGestureRecognizer.Tapped += (sender, e) =>
		    {

				// The sender is fila, the row the recognizer is attached to. Its BindingContext is
				// the item set further down, so the cast holds.
				var tappedItem = (AutoCompartidoDiaVO)((StackLayout)sender).BindingContext;
				// Flips the flag on the bound item and then syncs the grid, keeping mark and flag
				// in step; this path does not call ActionItemTapped.
				tappedItem.IsSeleccionado = !tappedItem.IsSeleccionado;


                //visivilidad
                grid.IsVisible = tappedItem.IsSeleccionado;

            };
            fila.GestureRecognizers.Add(tapGestureRecognizer);


            BoxView line = new BoxView()
            {
            };

            _stackInformacionViaje.Children.Add(encabezado);


            _stackVirtual.Children.Add(_stackInformacionViaje);
            _stackGeneral.Children.Add(_stackVirtual);
            _stackGeneral.Children.Add(grid);



            // Set while the row is built, before any tap can fire; the Tapped handler reads the
            // item back from here.
            fila.BindingContext = entidad;
            fila.Children.Add(_stackGeneral);
            fila.Children.Add(line);

            //Lista
            if (this.lstViewFechas.Children.Count == 0)
            {
                // Added only while lstViewFechas is still empty, which means before the first row.
                // With rows A and B the children become BoxView, A, B, and each row ends with its
                // own BoxView.
                BoxView _line = new BoxView();
                this.lstViewFechas.Children.Add(_line);
            }

            this.lstViewFechas.Children.Add(fila);




        }
        
    }
}
