/*
 * Draws a circular sync button on a SkiaSharp canvas: a progress ring while in progress and a full
 * ring otherwise, with an up or down arrow in the centre, or a check mark once completed. Progress
 * is either set directly or interpolated by a timer over AnimationDuration milliseconds. Each
 * change raises InvalidateAction so the host can redraw by calling RenderComponent.
 * RenderComponent sets strokeWidth before any draw helper reads it, so the helpers are only valid
 * when called from it.
 */
using System;
using System.Diagnostics;
using System.Timers;
using SkiaSharp;

namespace BrilaNor.Core.Components
{
	public class CircularProgressCore
	{
		/// <summary>
		/// Tick period in milliseconds. With a 250 ms duration the timer fires near 100, 200 and
		/// 300 ms, which gives two interpolated steps and then a snap to the target.
		/// </summary>
		private const int AnimationInterval = 100;

		/// <summary>
		/// Percent on a 0 to 100 scale; DrawProgress maps 100 to a full 360 degree sweep.
		/// </summary>
		private double progress;
		/// <summary>
		/// Derived from the canvas on every render, then shared by all draw helpers.
		/// </summary>
		private int strokeWidth;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so animated Progress updates
		/// and InvalidateAction run off the caller's thread.
		/// </summary>
		private readonly System.Timers.Timer animationTimer;
		private readonly Stopwatch animationStopwatch;

		public SyncButtonType SyncButtonType { get; set; }
		private SyncButtonState SyncButtonState { get; set; }

		public double Progress
		{
			get => progress;
			set
			{
				// Every assignment requests a redraw, including each animation tick.
				progress = value;
				InvalidateAction?.Invoke();
			}
		}

		private double AnimationTargetValue { get; set; }
		private double AnimationStartingValue { get; set; }
		/// <summary>
		/// While true, SetProgress ignores its values so they don't fight the running
		/// interpolation.
		/// </summary>
		private bool isAnimating { get; set; }
		private SKColor Gray200 => new SKColor(0xE2, 0xE4, 0xE7);
		private SKColor Gray500 => new SKColor(0xAA, 0xAF, 0xB8);
		private SKColor Primary600 => new SKColor(0x2, 0x53, 0xD9);

		/// <summary>
		/// Static and writable, so a change applies to every instance, including animations already
		/// running.
		/// </summary>
		public static long AnimationDuration = 250;

		public Action InvalidateAction { get; set; }
		public Action<SyncButtonState> UpdateStateAction { get; set; }
		/// <summary>
		/// Set to true on entering the Completed state; nothing in this class sets it back.
		/// </summary>
		public bool IsCompleting { get; private set; }

		public CircularProgressCore()
		{
			animationStopwatch = new Stopwatch();
			animationTimer = new System.Timers.Timer(AnimationInterval);
			animationTimer.Elapsed += (_, __) =>
			{
				// Once the duration has passed, both clocks stop and Progress snaps to the exact
				// target rather than the last interpolated value.
				if (animationStopwatch.ElapsedMilliseconds >= AnimationDuration)
				{
					animationStopwatch.Stop();
					animationTimer.Stop();
					isAnimating = false;
					Progress = AnimationTargetValue;
					return;
				}
				// Example: start 20, target 60, 100 ms elapsed of 250 gives percentDone 0.4 and
				// Progress 20 + 40 × 0.4 = 36.
				var percentDone = Math.Min(1f, (float)animationStopwatch.ElapsedMilliseconds / AnimationDuration);
				Progress = (AnimationTargetValue - AnimationStartingValue) * percentDone + AnimationStartingValue;
			};
		}

		public void SetSyncButtonState(SyncButtonState newState)
		{
			// Repeating the current state returns early without a redraw.
			if (newState == SyncButtonState)
				return;

			switch (newState)
			{
				// Completed is the only state with a side effect beyond storing the state.
				case SyncButtonState.SyncButtonStateCompleted:
					IsCompleting = true;
					break;
				case SyncButtonState.SyncButtonStateInitial:
					break;
				case SyncButtonState.SyncButtonStateInProgress:
					break;
				case SyncButtonState.SyncButtonStateDisabled:
					break;
			}
			SyncButtonState = newState;
			InvalidateAction?.Invoke();
		}

		public void SetProgress(double targetValue)
		{
			// Setting a value forces InProgress directly, bypassing SetSyncButtonState, so
			// IsCompleting is untouched. The redraw comes from the Progress setter.
			if (SyncButtonState != SyncButtonState.SyncButtonStateInProgress)
			{
				SyncButtonState = SyncButtonState.SyncButtonStateInProgress;
			}
			if (isAnimating)
				return;
			Progress = targetValue;
		}

		public void AnimateTo(double targetValue)
		{
			isAnimating = true;
			AnimationTargetValue = targetValue;
			// Starting from the current Progress means a call during an animation continues from
			// the interpolated value, and the stopwatch restarts the full duration.
			AnimationStartingValue = Progress;
			animationStopwatch.Restart();
			animationTimer.Start();
		}

		public void RenderComponent(SKCanvas canvas, SKImageInfo imageInfo)
		{
			canvas.Clear(SKColors.Transparent);
			// All drawing fits the top-left square of the shorter side. Example: 200×300 gives
			// 200, with a stroke width of 10.
			var minSideHeight = Math.Min(imageInfo.Width, imageInfo.Height);
			strokeWidth = minSideHeight / 20;
			// Only InProgress shows the grey track and the arc. Every state except Completed shows
			// the arrow, including InProgress and Disabled.
			if (SyncButtonState == SyncButtonState.SyncButtonStateInProgress)
			{
				DrawUnprogressedCircle(canvas, minSideHeight);
				DrawProgress(canvas, minSideHeight);
			}
			else
			{
				DrawFullCircle(canvas, minSideHeight);
			}
			if (SyncButtonState == SyncButtonState.SyncButtonStateCompleted)
			{
				DrawCheckMark(canvas, minSideHeight);
			}
			else
			{
				DrawArrow(canvas, minSideHeight);
			}
		}

		/// <summary>
		/// In the Disabled state every colour passed through here becomes Gray500.
		/// </summary>
		private SKColor StateColor(SKColor baseColor) => SyncButtonState == SyncButtonState.SyncButtonStateDisabled ? Gray500 : baseColor;

		private void DrawCheckMark(SKCanvas canvas, int minSideHeight)
		{
			// Integer division. Example: side 120 gives separation 10 and the points (38,70),
			// (50,80) and (80,40): an open two-segment tick.
			var separation = minSideHeight / 12;
			var path = new SKPath();
			var x1 = minSideHeight / 2 - separation * 2.2f;
			var y1 = minSideHeight / 2 + separation;
			var x2 = minSideHeight / 2 - separation;
			var y2 = minSideHeight / 2 + separation * 2;
			var x3 = x2 + separation * 3;
			var y3 = y2 - separation * 4;
			var points = new[]
			{
				new SKPoint(x1, y1),
				new SKPoint(x2, y2),
				new SKPoint(x3, y3)
			};
			path.AddPoly(points, false);
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Stroke;
				paint.Color = Primary600;
				paint.StrokeWidth = strokeWidth;
				paint.StrokeCap = SKStrokeCap.Round;
				paint.IsAntialias = true;
				canvas.DrawPath(path, paint);
			}
		}

		private void DrawArrow(SKCanvas canvas, int minSideHeight)
		{
			// Upload draws the upward arrow; any other type falls back to the downward one.
			var path = SyncButtonType == SyncButtonType.SyncButtonTypeUpload
				? DrawUploadArrow(minSideHeight)
				: DrawDownloadArrow(minSideHeight);
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Fill;
				paint.Color = StateColor(Primary600);
				paint.StrokeWidth = strokeWidth;
				paint.StrokeCap = SKStrokeCap.Round;
				paint.IsAntialias = true;
				canvas.DrawPath(path, paint);
			}
		}

		private SKPath DrawDownloadArrow(int minSideHeight)
		{
			// Example with side 160: arrow dimension 20. The head runs from (70,70) up to a shaft
			// top and down to its tip at (80,90). A separate bar starts at (52,100) and is 56 wide
			// and 10 tall.
			var arrowDimension = minSideHeight / 8;
			var path = new SKPath();
			path.MoveTo(minSideHeight / 2 - arrowDimension / 2, minSideHeight / 2 - arrowDimension / 2);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y - arrowDimension);
			path.LineTo(path.LastPoint.X + arrowDimension, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y + arrowDimension);
			path.LineTo(path.LastPoint.X + arrowDimension / 2, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X - arrowDimension, path.LastPoint.Y + arrowDimension);
			var lineY = path.LastPoint.Y;
			path.LineTo(path.LastPoint.X - arrowDimension, path.LastPoint.Y - arrowDimension);
			path.LineTo(path.LastPoint.X + arrowDimension / 2, path.LastPoint.Y);
			path.MoveTo(minSideHeight / 2 - arrowDimension * 1.4f, lineY + arrowDimension / 2);
			path.LineTo(path.LastPoint.X + arrowDimension * 2.8f, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y + arrowDimension / 2);
			path.LineTo(path.LastPoint.X - arrowDimension * 2.8f, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y - arrowDimension / 2);
			path.Close();
			return path;
		}

		private SKPath DrawUploadArrow(int minSideHeight)
		{
			var arrowDimension = minSideHeight / 8;
			var path = new SKPath();
			// Example with side 160: the bar spans y 50 to 60 from x 52 to 108. The head's tip is
			// at (80,70), and the shaft runs down to y 110.
			var lineY = minSideHeight / 2 - arrowDimension / 2 - arrowDimension;
			path.MoveTo(minSideHeight / 2 - arrowDimension * 1.4f, lineY);
			path.LineTo(path.LastPoint.X + arrowDimension * 2.8f, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y + arrowDimension / 2);
			path.LineTo(path.LastPoint.X - arrowDimension * 2.8f, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y - arrowDimension / 2);
			path.MoveTo(path.LastPoint.X + arrowDimension * 1.4f, path.LastPoint.Y + arrowDimension);
			path.LineTo(path.LastPoint.X + arrowDimension, path.LastPoint.Y + arrowDimension);
			path.LineTo(path.LastPoint.X - arrowDimension / 2, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y + arrowDimension);
			path.LineTo(path.LastPoint.X - arrowDimension, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X, path.LastPoint.Y - arrowDimension);
			path.LineTo(path.LastPoint.X - arrowDimension / 2, path.LastPoint.Y);
			path.LineTo(path.LastPoint.X + arrowDimension, path.LastPoint.Y - arrowDimension);
			return path;
		}

		private void DrawProgress(SKCanvas canvas, int minSideHeight)
		{
			// Inset by half the stroke so the arc's thick line stays inside the square. Example:
			// side 200 and stroke 10 give a rect at (5,5) of size 190.
			var rect = new SKRect
			{
				Size = new SKSize(minSideHeight - strokeWidth, minSideHeight - strokeWidth),
				Location = new SKPoint(strokeWidth / 2, strokeWidth / 2)
			};
			// In Skia, 0 degrees is three o'clock and positive sweeps run clockwise, so -90 starts
			// the arc at twelve o'clock. Progress 25 sweeps 90 degrees.
			var startAngle = -90;
			var sweepAngle = (float)(Progress / 100 * 360);
			var path = new SKPath();
			path.AddArc(rect, startAngle, sweepAngle);
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Stroke;
				paint.Color = StateColor(Primary600);
				paint.StrokeWidth = strokeWidth;
				paint.IsAntialias = true;
				canvas.DrawPath(path, paint);
			}
		}

		private void DrawUnprogressedCircle(SKCanvas canvas, int minSideHeight)
		{
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Stroke;
				paint.IsAntialias = true;
				paint.Color = StateColor(Gray200);
				paint.StrokeWidth = strokeWidth;

				// Radius is shortened by half the stroke so the ring touches the square's edges
				// without clipping.
				canvas.DrawCircle(
					minSideHeight / 2,
					minSideHeight / 2,
					minSideHeight / 2 - strokeWidth / 2,
					paint);
			}
		}

		private void DrawFullCircle(SKCanvas canvas, int minSideHeight)
		{
			using (var paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Stroke;
				paint.IsAntialias = true;
				paint.Color = StateColor(Primary600);
				paint.StrokeWidth = strokeWidth;
				
				// One pixel smaller than the radius of the in-progress track ring.
				var radius = minSideHeight / 2 - strokeWidth / 2 - 1;
				canvas.DrawCircle(
					minSideHeight / 2,
					minSideHeight / 2,
					radius,
					paint);
			}
		}
	}
}
