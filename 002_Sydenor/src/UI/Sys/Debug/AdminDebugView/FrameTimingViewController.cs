/*
 * Every tenth frame, reads main-thread, render-thread and GPU frame rates from the shared counter
 * and passes them to the attached view. Each rate is tagged as lowest, highest or between the
 * other two. The lowest positive rate is passed as well.
 */
using NLog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Performance;
using System;
using UnityEngine;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
	public class FrameTimingViewController : ViewController
	{
		private FrameTimingCounter counter;
		private FrameTimingView view;

		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<FrameTimingView>();
		}

		protected override void Start()
		{
			base.Start();

			counter = FrameTimingCounter.SharedInstance;
		}

		private void Update()
		{
			// The counter stays null until Start runs, or when no shared counter exists.
			if (counter == null)
			{
				return;
			}

			if (Time.frameCount % 10 != 0)
			{
				return;
			}

			double mainThreadFps = counter.MainThreadFps;
			double renderThreadFps = counter.RenderThreadFps;
			double gpuFps = counter.GpuFps;
			double min = GetMin(mainThreadFps, renderThreadFps, gpuFps);

			view.SetMainThreadFps(mainThreadFps, GetHighlight(mainThreadFps, renderThreadFps, gpuFps));
			view.SetRenderThreadFps(renderThreadFps, GetHighlight(renderThreadFps, mainThreadFps, gpuFps));
			view.SetGpuFps(gpuFps, GetHighlight(gpuFps, mainThreadFps, renderThreadFps));
			view.SetMinFps(min);
		}

		private void Compare(double value, double a, double b, out bool isMin, out bool isMax)
		{
			isMin = value <= a && value <= b;
			isMax = value >= a && value >= b;
		}

		/// <summary>
		/// Ties count as lowest, so three equal rates all give -1. For example, 60 against 30 and
		/// 45 gives 1.
		/// </summary>
		private int GetHighlight(double value, double a, double b)
		{
			Compare(value, a, b, out var isMin, out var isMax);

			if (isMin)
			{
				return -1;
			}

			if (isMax)
			{
				return 1;
			}

			return 0;
		}

		private double GetMin(double a, double b, double c)
		{
			// Non-positive rates count as missing by becoming double.MaxValue. For example, (0,
			// 50, 30) gives 30, and if all three rates are missing the result is 0.
			if (a <= 0)
			{
				a = double.MaxValue;
			}

			if (b <= 0)
			{
				b = double.MaxValue;
			}

			if (c <= 0)
			{
				c = double.MaxValue;
			}

			double min = Math.Min(a, Math.Min(b, c));
			if (min != double.MaxValue)
			{
				return min;
			}

			return 0;
		}
	}
}
