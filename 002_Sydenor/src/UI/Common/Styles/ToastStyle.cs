/*
 * Describes how a toast looks: text and icon colors, a Resources icon path and an optional
 * timeout. The constructor is private, so instances come only from the preset properties, each
 * built fresh on every read, or from With. Only Warning sets a Timeout, of 10 seconds; the other
 * presets leave it null.
 */
using System;
using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	public class ToastStyle
	{
		/// <summary>
		/// Unlike the other members this is a settable public field, so a caller can change it on
		/// an instance; since each preset read returns a new object, that change stays with that
		/// instance.
		/// </summary>
		public TimeSpan? Timeout;

		private ToastStyle(Color textColor, Color iconColor, string iconPath, TimeSpan? timeout = null)
		{
			TextColor = textColor;
			IconColor = iconColor;
			IconPath = iconPath;
			Timeout = timeout;
		}
		
		public Color TextColor { get; }

		public Color IconColor { get; }

		public string IconPath { get; }

		public static ToastStyle Success => new ToastStyle(
			Consts.Colors.Design3.Toast.Text.Positive,
			Consts.Colors.Design3.Toast.Icon.Positive,
			"Images/Design3/Toast/icon-yes");
		
		public static ToastStyle Info => new ToastStyle(
			Consts.Colors.Design3.Toast.Text.Informative,
			Consts.Colors.Design3.Toast.Icon.Informative,
			"Images/Design3/Toast/icon-info-circle");
		
		public static ToastStyle Warning => new ToastStyle(
			Consts.Colors.Design3.Toast.Text.Warning,
			Consts.Colors.Design3.Toast.Icon.Warning,
			"Images/Design3/Toast/icon-warning-triangle",
			TimeSpan.FromSeconds(10));
		
		public static ToastStyle Error => new ToastStyle(
			Consts.Colors.Design3.Toast.Text.Negative,
			Consts.Colors.Design3.Toast.Icon.Negative,
			"Images/Design3/Toast/icon-warning-triangle");
		
		public static ToastStyle Update => new ToastStyle(
			Consts.Colors.Design3.Toast.Text.Default,
			Consts.Colors.Design3.Toast.Icon.Active,
			"Images/Design3/Toast/icon-update");
		
		public ToastStyle With(Color? textColor = null, Color? iconColor = null, string iconPath = null)
		{
			return new ToastStyle(
				textColor ?? TextColor,
				iconColor ?? IconColor,
				iconPath ?? IconPath);
		}
	}
}
