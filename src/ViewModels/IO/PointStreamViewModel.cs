/*
 * Wraps a point stream for display, pairing it with a plot series and an X mapper that translates
 * between the stream's own X values and the shown axis. Range queries and reads go through the
 * mapper in both directions. Visibility is delegated to the series, and the series' IsVisible
 * changes are re-raised from this object.
 */
using HUDP.IO.Streams;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.IO.XMapper;
using HUDPClient.ViewModels.Plots;
using System;
using System.Data;
using System.Linq;

namespace HUDPClient.ViewModels.IO
{
    public abstract class PointStreamViewModel : NotifyPropertyChanged
    {
        private bool _isVisible;
        protected IXMapper Mapper;
        protected readonly IPointStream Model;

        public SeriesViewModel Series { get; }
        public string Name { get; }
        /// <summary>
        /// The range is mapped through the current mapper on every get, so it follows SetMapper,
        /// but no change notification is raised for it.
        /// </summary>
        public decimal XMin { get { return Mapper.Convert(Model.XMin); } }
        public decimal XMax { get { return Mapper.Convert(Model.XMax); } }
        public long Length { get { return Model.Length; } }
        public bool IsVisible { get { return Series.IsVisible; } set { Series.IsVisible = value; } }

        protected PointStreamViewModel(IPointStream model, string name, SeriesViewModel series, IXMapper mapper)
        {
            Name = name;
            Model = model;
            Series = series;
            Mapper = mapper;
            Series.PropertyChanged += Series_PropertyChanged;
        }

		private void Series_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsVisible")
				RaisePropertyChanged("IsVisible");
		}

		public Point<decimal, Object>[] Read(decimal convertedXMin, Rounding xMinRounding, decimal convertedXMax, Rounding xMaxRounding = Rounding.Backward)
		{
			// The requested bounds are mapped back into stream coordinates before reading, and
			// each returned X is mapped forward. Empty points stay default, so gaps keep their
			// positions in the array.
			return this.Model.Read(this.Mapper.ConvertBack(convertedXMin), xMinRounding, this.Mapper.ConvertBack(convertedXMax), xMaxRounding)
				.Select(p => !p.IsEmpty ? new Point<decimal, Object>(this.Mapper.Convert(p.X), p.Y) : default(Point<decimal, Object>))
				.ToArray();
		}

		public virtual void SetMapper(IXMapper mapper)
		{
			this.Mapper = mapper;
		}
	}
}
