/*
 * Turns a raw marker value into display form: device types become their full name, dates become
 * local-time text, and quantities become a friendly string; any other value passes through
 * unchanged.
 */
using HUDP.Common.Packets;
using HUDPClient.Extensions;
using System;
using UnitsNet;

namespace HUDPClient.ViewModels.IO
{
    public static class FriendlyInfoHelper
    {
        public static object GetFriendlyInfo(object info)
        {
            switch (info)
            {
                case DeviceTypes dt: return dt.GetFullName();
                case DateTime dt: return dt.ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss");
                case IQuantity quantity: return quantity.ToFriendlyString();
                default: return info;
            }
        }
    }
}
