/*
 * Turns each incoming Data packet into per-channel amplitude and phase for six channels. First it
 * rotates each channel's raw I/Q pair by a fixed per-channel angle. It then computes each
 * channel's phase relative to the selected channel, and from that derives summary values from
 * channels 1–3 and 4–6. ChannelsUpdatedEvent is raised after every packet, whether or not it was a
 * Data packet.
 */
using System;
using System.Collections.Generic;
using HUDP.Common.Packets.Devices.DistanceMeter;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDP.Common.Clients.Devices;

namespace HUDPClient.ViewModels.Clients.Devices.DistanceMeter
{
	public class DistanceMeterViewModel : DeviceViewModel
	{
		public event EventHandler ChannelsUpdatedEvent;
		private double _u1Res;
		private double _u2Res;
		private ChannelViewModel _selectedChannel;
		private double _dist0;
		private double _dist2;
		private double _chi;
		private double _chq;
		private double _alfa;

		public double U1Res
		{
			get { return _u1Res; }
			set
			{
				_u1Res = value;
				RaisePropertyChanged(nameof(U1Res));
			}
		}

		public double U2Res
		{
			get { return _u2Res; }
			set
			{
				_u2Res = value;
				RaisePropertyChanged(nameof(U2Res));
			}
		}

		public double Dist0
		{
			get { return _dist0; }
			set
			{
				_dist0 = value;
				RaisePropertyChanged(nameof(Dist0));
			}
		}

		public double Dist2
		{
			get { return _dist2; }
			set
			{
				_dist2 = value;
				RaisePropertyChanged(nameof(Dist2));
			}
		}

		public double ChI
		{
			get { return _chi; }
			set
			{
				_chi = value;
				RaisePropertyChanged(nameof(ChI));
			}
		}

		public double ChQ
		{
			get { return _chq; }
			set
			{
				_chq = value;
				RaisePropertyChanged(nameof(ChQ));
			}
		}

		public double Alfa
		{
			get { return _alfa; }
			set
			{
				_alfa = value;
				RaisePropertyChanged(nameof(Alfa));
			}
		}

		public ChannelViewModel SelectedChannel
		{
			get { return _selectedChannel; }
			set
			{
				_selectedChannel = value;
				RaisePropertyChanged(nameof(SelectedChannel));
			}
		}

		public List<ChannelViewModel> Channels { get; } = new List<ChannelViewModel>();

		/// <summary>
		/// Main constructor
		/// </summary>
		public DistanceMeterViewModel(ClientViewModel underlyingClient, Device model)
			: base(underlyingClient, model)
		{
			for (int i = 0; i < 6; ++i)
				Channels.Add(new ChannelViewModel(i + 1));
			AsyncPacketReceived += DistanceMeterViewModel_AsyncPacketReceived;
		}

		private void DistanceMeterViewModel_AsyncPacketReceived(object sender, HUDP.Common.Packets.Packet packet)
		{
			// Per-channel rotation angles in degrees, indexed the same as Channels.
			var deltaAngles = new int[] { 0, 19, 40, 54, 71, 69 };

			var data = packet as Data;
			if (data != null)
			{
				// IQ значения дуг в пакете идут вразнобой
				for (int i = 0; i < 6; ++i)
				{
					var ch = Channels[i];
					int i1 = data.IValues[i];
					int q1 = data.QValues[i];
					ch.I = i1;
					ch.Q = q1;
					// Rotates (Q, I) by the channel's angle, and the cast truncates toward zero.
					// For channel 1 the angle is 0, so cos is 1 and sin is 0 and the values pass
					// through unchanged.
					q1 = (int)(ch.Q * Math.Cos(deltaAngles[i] * Math.PI / 180) + ch.I * Math.Sin(deltaAngles[i] * Math.PI / 180));
					i1 = (int)((-1) * ch.Q * Math.Sin(deltaAngles[i] * Math.PI / 180) + ch.I * Math.Cos(deltaAngles[i] * Math.PI / 180));
					ch.Amplitude = Math.Sqrt(Math.Pow(i1, 2) + Math.Pow(q1, 2));
					ch.Phase = Math.Atan2(i1, q1) * 180 / Math.PI;
					ch.I = i1;
					ch.Q = q1;
				}

				// Сдвиг фаз для определенного направления
				foreach (var ch in Channels)
				{
					// This loop runs after all phases are updated, so the selected channel's
					// current phase is used. If the selected channel is one of Channels, its own
					// relative phase comes out near 0. ChI and ChQ are overwritten on each pass,
					// so afterwards they hold the last channel's values.
					if (SelectedChannel != null)
					{
						ChQ = ch.Q * Math.Cos(this.SelectedChannel.Phase * Math.PI / 180) + ch.I * Math.Sin(this.SelectedChannel.Phase * Math.PI / 180);
						ChI = (-1) * ch.Q * Math.Sin(this.SelectedChannel.Phase * Math.PI / 180) + ch.I * Math.Cos(this.SelectedChannel.Phase * Math.PI / 180);
						ch.RelativePhase = Math.Atan2(ChI, ChQ) * 180 / Math.PI;
					}
					else
						ch.RelativePhase = double.NaN;
				}

				// Root-sum-square of the amplitudes: channels 1–3 give U1Res and channels 4–6 give
				// U2Res.
				U1Res = Math.Sqrt(Math.Pow(this.Channels[0].Amplitude, 2) + Math.Pow(this.Channels[1].Amplitude, 2) + Math.Pow(this.Channels[2].Amplitude, 2));
				U2Res = Math.Sqrt(Math.Pow(this.Channels[3].Amplitude, 2) + Math.Pow(this.Channels[4].Amplitude, 2) + Math.Pow(this.Channels[5].Amplitude, 2));
				// Alfa is the angle between the two three-amplitude vectors, worked out as the dot
				// product divided by U1Res·U2Res. If either vector is all zero, this gives 0/0 and
				// so NaN.
				Alfa = Math.Acos((this.Channels[0].Amplitude * this.Channels[3].Amplitude + this.Channels[1].Amplitude * this.Channels[4].Amplitude + this.Channels[2].Amplitude * this.Channels[5].Amplitude) / (U1Res * U2Res)) * 180 / Math.PI;
				// For example, U1Res = 3 and U2Res = 5 gives 0.4·3/2 = 0.6. If U2Res equals U1Res,
				// the double division gives infinity or NaN instead of throwing.
				Dist0 = 0.4 * U1Res / (U2Res - U1Res);
				Dist2 = 0.4 * Channels[2].Amplitude / (Channels[5].Amplitude - Channels[2].Amplitude);

			}
			OnChannelsUpdatedEvent();
		}


		protected virtual void OnChannelsUpdatedEvent()
		{
			ChannelsUpdatedEvent?.Invoke(this, EventArgs.Empty);
		}

	}
}
