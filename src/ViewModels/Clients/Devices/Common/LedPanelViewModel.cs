/*
 * Holds a two-row grid of LED view models plus an optional list of extra LEDs that are not laid
 * out in the grid. It indexes every LED by its Led key and publishes an ordered collection for
 * binding. Status and description updates are full replacements: any LED missing from the given
 * dictionary is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HUDP.Common.Packets.Statuses;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using Helpers.Enums;
using System.Windows;
using System.Collections.ObjectModel;

namespace HUDPClient.ViewModels.Clients.Devices.Common
{
	public class LedPanelViewModel : NotifyPropertyChanged
	{
		public Dictionary<Bpr2TLeds, LedViewModel> LedDictionary { get; } = new Dictionary<Bpr2TLeds, LedViewModel>();
		public LedViewModel[][] Panel { get; }
		private readonly List<LedViewModel> _invisibleLeds = new List<LedViewModel>();
		private ObservableCollection<LedViewModel> _allLeds;
		public ObservableCollection<LedViewModel> AllLeds
		{
			get { return _allLeds; }
			set
			{
				_allLeds = value;
				RaisePropertyChanged(nameof(AllLeds));
			}
		}

		/// <summary>
		/// The panel must have exactly two rows of equal, non-zero length, or an ArgumentException
		/// is thrown.
		/// </summary>
		public LedPanelViewModel(LedViewModel[][] panel, List<LedViewModel> invisibleLeds = null)
		{
			if (panel.Length != 2) throw new ArgumentException(nameof(panel));
			if ((panel[0].Length < 1) || (panel[0].Length != panel[1].Length)) throw new ArgumentException(nameof(panel));
			Panel = panel;
			if (invisibleLeds != null)
				_invisibleLeds.AddRange(invisibleLeds);

			// Dictionary.Add throws if two LEDs share the same Led key, so each key may appear
			// only once across the grid and the extra LEDs.
			foreach (var led in GetAllLeds())
				LedDictionary.Add(led.Led, led);

			// Invoke runs synchronously on the UI dispatcher, so AllLeds is set before the
			// constructor returns.
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				AllLeds = new ObservableCollection<LedViewModel>(GetAllLeds().OrderBy(l => l.Led.GetDescription()));
			}));
		}

		/// <summary>
		/// Passing empty dictionaries sets every LED to Undefined and clears every description.
		/// </summary>
		public void Reset()
		{
			UpdateStatuses(new Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses>());
			UpdateDescriptions(new Dictionary<Bpr2TLeds, string>());
		}

		public void UpdateStatuses(Dictionary<Bpr2TLeds, BPR_2T_LedGlowStatuses> ledStatuses)
		{
			foreach (var led in GetAllLeds())
			{
				BPR_2T_LedGlowStatuses status;
				led.Status = ledStatuses.TryGetValue(led.Led, out status)
					? status : BPR_2T_LedGlowStatuses.Undefined;
			}
		}

		public void UpdateDescriptions(Dictionary<Bpr2TLeds, string> ledDescriptions)
		{
			foreach (var led in GetAllLeds())
			{
				string description;
				led.Description = ledDescriptions.TryGetValue(led.Led, out description) ? description : null;
			}
		}

		/// <summary>
		/// Returns all panel leds followed by the invisible ones
		/// </summary>
		private IEnumerable<LedViewModel> GetAllLeds()
		{
			// Yields row 0, then row 1, then the extra LEDs in list order.
			foreach (var line in Panel)
				foreach (var led in line)
					yield return led;

			foreach (var led in _invisibleLeds)
				yield return led;
		}
	}
}
