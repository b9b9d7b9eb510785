/*
 * Turns the Lottie data model into this library's Skl wrapper objects and SkiaSharp values, all as
 * extension methods. Layer lists are built with CreateSklLayer and then changed in place.
 * SetLayersParent links each layer to its parent by index, and SetLayersMatte folds each
 * content/matte pair into one MatteCompositeLayer. Shape groups are filled by
 * SetSklShapeGroupContents, and SetSklShapeGroupColors pushes fill and stroke down into nested
 * groups. The ToSkPath overloads read each shape's CurrentValue properties, so they build geometry
 * for whatever frame was last set. The remaining helpers map enums, points, colors and keyframes
 * one value at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using MoreLinq.Extensions;
using SkiaSharp;
using Valteno.SKLottie.Content;
using Valteno.SKLottie.Layers;
using BezierSegment = CommunityToolkit.WinUI.Lottie.Animatables.BezierSegment;
using Ellipse = CommunityToolkit.WinUI.Lottie.LottieData.Ellipse;
using ImageLayer = CommunityToolkit.WinUI.Lottie.LottieData.ImageLayer;
using LineCapType = CommunityToolkit.WinUI.Lottie.LottieData.ShapeStroke.LineCapType;
using LineJoinType = CommunityToolkit.WinUI.Lottie.LottieData.ShapeStroke.LineJoinType;
using Path = CommunityToolkit.WinUI.Lottie.LottieData.Path;
using PathGeometry = CommunityToolkit.WinUI.Lottie.Animatables.PathGeometry;
using Rectangle = CommunityToolkit.WinUI.Lottie.LottieData.Rectangle;
using RoundCorners = CommunityToolkit.WinUI.Lottie.LottieData.RoundCorners;
using Transform = CommunityToolkit.WinUI.Lottie.LottieData.Transform;
using Vector2 = CommunityToolkit.WinUI.Lottie.Animatables.Vector2;

namespace Valteno.SKLottie
{
	internal static class Factories
	{
		/// <summary>
		/// Picks the wrapper by the layer's runtime type; any type not listed becomes an
		/// SklUnknownLayer rather than failing.
		/// </summary>
		public static SklLayer CreateSklLayer(this Layer layer)
		{
			return layer switch
			{
				ImageLayer imageLayer => new SklImageLayer(imageLayer),

				ShapeLayer shapeLayer => new SklShapeLayer(shapeLayer),

				SolidLayer solidLayer => new SklSolidLayer(solidLayer),

				TextLayer textLayer => new SklTextLayer(textLayer),

				NullLayer nullLayer => new SklNullLayer(nullLayer),

				PreCompLayer preCompLayer => new SklPreCompLayer(preCompLayer),

				_ => new SklUnknownLayer(layer)
			};
		}

		/// <summary>
		/// Resolves ParentIndex to the first layer in the same list whose Index equals it. If none
		/// matches, Parent becomes null, and layers without a ParentIndex keep whatever Parent they
		/// already had.
		/// </summary>
		public static void SetLayersParent(this List<SklLayer> layers)
		{
			foreach (var sklLayer in layers)
			{
				if (sklLayer.ParentIndex.HasValue)
					sklLayer.Parent = layers.FirstOrDefault(v => v.Index == sklLayer.ParentIndex);
			}
		}

		public static void SetLayersMatte(this List<SklLayer> layers)
		{
			// Each layer whose matte type is not None is the content, and the layer right after it
			// is its matte. Both are removed and one composite takes index i, so the list shrinks
			// by one per pair and the loop moves on to the layer after the pair. Example:
			// [A(Alpha), B(None), C] becomes [Composite(matte B, content A), C].
			for (var i = 0; i < layers.Count; i++)
			{
				if (layers[i].LayerMatteType == Layer.MatteType.None)
					continue;

				// A matte type on the last layer leaves no following layer to act as its matte, so
				// it is rejected.
				if (i == (layers.Count - 1))
					throw new NotSupportedException("最后一个图层的模版模式不为 None,不知道如何处理");

				var matteLayer = layers[i + 1];
				var contentLayer = layers[i];

				//连续的两个都不能为其他模式
				if (matteLayer.LayerMatteType != Layer.MatteType.None)
					throw new ApplicationException("连续的两个图层模版模式不为 None,不知道如何处理");

				// Only SrcOver, which is Lottie's Normal, is accepted on either layer of the pair;
				// any other blend mode throws.
				if (contentLayer.BlendMode != SKBlendMode.SrcOver || matteLayer.BlendMode != SKBlendMode.SrcOver)
					throw new NotSupportedException("蒙版图层和被蒙版图层中出现了混合模式,不知道如何处理");

				// The second RemoveAt at the same index removes the matte, which shifted down into
				// slot i after the content was removed.
				layers.RemoveAt(i);
				layers.RemoveAt(i);

				var compositeLayer = new MatteCompositeLayer(matteLayer, contentLayer);
				layers.Insert(i, compositeLayer);
			}
		}

		/// <summary>
		/// Maps each Lottie shape item to its Skl wrapper in input order, and items of any type not
		/// listed are dropped silently. A Transform is not added to Contents but replaces the
		/// group's SklTransform, so the last one wins.
		/// </summary>
		public static void SetSklShapeGroupContents(this ISklShapeGroup sklShapeGroup, IEnumerable<ShapeLayerContent> contents)
		{
			SklMergePaths? mergePaths = null;

			foreach (var shapeLayerContent in contents)
			{
				switch (shapeLayerContent)
				{
					// After a MergePaths appears, later Path items go into its Shapes instead of
					// the group; mergePaths tracks only the most recent one.
					case MergePaths shapeObj:
						mergePaths = new SklMergePaths(shapeObj);
						sklShapeGroup.Contents.Add(mergePaths);
						continue;

					case Path shapeObj:
					{
						var sklPath = new SklPath(shapeObj);
						if (mergePaths != null)
							mergePaths.Shapes.Add(sklPath);
						else
							sklShapeGroup.Contents.Add(sklPath);
						break;
					}

					case TrimPath shapeObj:
					{
						var sklTrimPath = new SklTrimPath(shapeObj);
						sklShapeGroup.Contents.Add(sklTrimPath);
						break;
					}

					case Polystar shapeObj:
					{
						var sklPolystar = new SklPolystar(shapeObj);
						sklShapeGroup.Contents.Add(sklPolystar);
						break;
					}

					case Rectangle shapeObj:
					{
						sklShapeGroup.Contents.Add(new SklRectangle(shapeObj));
						break;
					}

					case SolidColorStroke shapeObj:
					{
						sklShapeGroup.Contents.Add(new SklSolidColorStroke(shapeObj));
						break;
					}

					case SolidColorFill shapeObj:
					{
						sklShapeGroup.Contents.Add(new SklSolidColorFill(shapeObj));
						break;
					}

					case LinearGradientFill shapeObj:
					{
						sklShapeGroup.Contents.Add(new SklLinearGradientFill(shapeObj));
						break;
					}

					case RadialGradientFill shapeObj:
					{
						sklShapeGroup.Contents.Add(new SklRadialGradientFill(shapeObj));
						break;
					}

					case Transform shapeObj:
					{
						sklShapeGroup.SklTransform = new SklTransform(shapeObj);
						break;
					}

					case Ellipse shapeObj:
					{
						var sklEllipse = new SklEllipse(shapeObj);
						sklShapeGroup.Contents.Add(sklEllipse);
						break;
					}

					case ShapeGroup shapeObj:
					{
						var sklContentShapeGroup = new SklShapeGroup(shapeObj);
						sklShapeGroup.Contents.Add(sklContentShapeGroup);
						break;
					}

					case RoundCorners shapeObj:
					{
						var sklRoundCorners = new SklRoundCorners(shapeObj);
						sklShapeGroup.Contents.Add(sklRoundCorners);
						break;
					}

					case Repeater shapeObj:
					{
						var sklRepeater = new SklRepeater(shapeObj);
						sklShapeGroup.Contents.Add(sklRepeater);

						break;
					}
				}
			}

			// Once a merge exists, every SklShape still left directly in Contents is moved into
			// its Shapes, including shapes that came before the MergePaths, so they are merged
			// rather than drawn alone.
			if (mergePaths != null)
			{
				var shapeArray = sklShapeGroup.Contents.OfType<SklShape>().ToArray();
				shapeArray.ForEach(v => sklShapeGroup.Contents.Remove(v));
				mergePaths.Shapes.AddRange(shapeArray);
			}
		}

		/// <summary>
		/// shapeGroup结构比较奇怪,颜色是由shapeGroup包一层进行赋值的
		/// </summary>
		/// <param name="sklShapeGroup"></param>
		public static void SetSklShapeGroupColors(this ISklShapeGroup sklShapeGroup)
		{
			// Each nested group inherits the parent's fill and stroke only where its own is null,
			// then recurses. A value set high up therefore reaches every deeper group that has
			// none of its own.
			foreach (var shapeGroup in sklShapeGroup.Contents.OfType<ISklShapeGroup?>())
			{
				if (shapeGroup != null)
				{
					shapeGroup.SklShapeFill ??= sklShapeGroup.SklShapeFill;

					shapeGroup.SklSolidColorStroke ??= sklShapeGroup.SklSolidColorStroke;

					shapeGroup.SetSklShapeGroupColors();
				}
			}
		}

		/// <summary>
		/// Lottie Normal is Skia's default SrcOver; any value outside the listed cases throws.
		/// </summary>
		public static SKBlendMode ToSkBlendMode(this BlendMode blendMode)
		{
			return blendMode switch
			{
				BlendMode.Darken => SKBlendMode.Darken,
				BlendMode.Normal => SKBlendMode.SrcOver,
				BlendMode.ColorBurn => SKBlendMode.ColorBurn,
				BlendMode.ColorDodge => SKBlendMode.ColorDodge,
				BlendMode.Difference => SKBlendMode.Difference,
				BlendMode.Exclusion => SKBlendMode.Exclusion,
				BlendMode.HardLight => SKBlendMode.HardLight,
				BlendMode.Hue => SKBlendMode.Hue,
				BlendMode.Lighten => SKBlendMode.Lighten,
				BlendMode.Luminosity => SKBlendMode.Luminosity,
				BlendMode.Multiply => SKBlendMode.Multiply,
				BlendMode.Overlay => SKBlendMode.Overlay,
				BlendMode.Saturation => SKBlendMode.Saturation,
				BlendMode.Color => SKBlendMode.Color,
				BlendMode.Screen => SKBlendMode.Screen,
				BlendMode.SoftLight => SKBlendMode.SoftLight,
				_ => throw new ArgumentOutOfRangeException()
			};
		}

		public static SKPoint ToSKPoint(this Vector2 vector2)
		{
			return new SKPoint((float)vector2.X, (float)vector2.Y);
		}

		/// <summary>
		/// Color channels are 0..1 fractions scaled to bytes, and opacity scales alpha only.
		/// Example: A = 1 with opacity = 0.5 gives 127.5, which the cast truncates to 127.
		/// </summary>
		public static SKColor ToSKColor(this Color color, double opacity)
		{
			return new SKColor(
				(byte)(color.R * 255),
				(byte)(color.G * 255),
				(byte)(color.B * 255),
				(byte)(color.A * opacity * 255));
		}

		/// <summary>
		/// Only rectangles, paths and ellipses produce geometry; any other shape yields an empty
		/// path.
		/// </summary>
		public static SKPath ToSkPath(this SklShape sklShape)
		{
			switch (sklShape)
			{
				case SklRectangle sklRectangle:
					return sklRectangle.ToSkPath();

				case SklPath sklPath:
					return sklPath.ToSkPath();

				case SklEllipse sklEllipse:
					return sklEllipse.ToSkPath();

				default:
					return new SKPath();
			}
		}

		/// <summary>
		/// Position is the center, so the bounds start half the diameter up and to the left.
		/// Example: center (50, 50) with diameter (20, 10) gives x 40, y 45, width 20, height 10.
		/// Reverse draws counter-clockwise, and every other direction draws clockwise.
		/// </summary>
		public static SKPath ToSkPath(this SklEllipse sklEllipse)
		{
			var position = sklEllipse.Position.CurrentValue;
			var size = sklEllipse.Diameter.CurrentValue;

			var skRect = SKRect.Create(
				(float)(position.X - size.X / 2),
				(float)(position.Y - size.Y / 2),
				(float)size.X,
				(float)size.Y);

			var skPath = new SKPath();
			skPath.AddOval(skRect, sklEllipse.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);

			return skPath;
		}

		/// <summary>
		/// Uses the same center-based bounds as the ellipse; Roundness serves as one radius for
		/// both axes of every corner.
		/// </summary>
		public static SKPath ToSkPath(this SklRectangle sklRectangle)
		{
			var position = sklRectangle.Position.CurrentValue;
			var size = sklRectangle.Size.CurrentValue;

			var skRoundRect = new SKRoundRect(
				SKRect.Create(
					(float)(position.X - size.X / 2),
					(float)(position.Y - size.Y / 2),
					(float)size.X,
					(float)size.Y),
				(float)sklRectangle.Roundness.CurrentValue);

			var skPath = new SKPath();
			skPath.AddRoundRect(skRoundRect, sklRectangle.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);

			return skPath;
		}

		/// <summary>
		/// None is drawn like Forward. Straight segments use only their end points, and curves use
		/// all four control points. In Reverse the end points swap and the inner control points are
		/// taken 2 then 1, which traces the same curve backwards.
		/// </summary>
		public static SKPath ToSkPath(this SklPath sklPath)
		{
			var skPath = new SKPath();

			var newPath = sklPath.Data.CurrentValue;
			// Reverse direction walks the segments from the last to the first, so each one starts
			// where the one before it ended and the outline stays one contour.
			foreach (var lottieBezierSegment in sklPath.DrawingDirection == DrawingDirection.Reverse ? Enumerable.Reverse(newPath.BezierSegments) : newPath.BezierSegments)
			{
				if (lottieBezierSegment.IsALine)
				{
					if (sklPath.DrawingDirection == DrawingDirection.Forward || sklPath.DrawingDirection == DrawingDirection.None)
					{
						skPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint0.ToSKPoint());
						skPath.LineTo(lottieBezierSegment.ControlPoint3.ToSKPoint());
					}
					else if (sklPath.DrawingDirection == DrawingDirection.Reverse)
					{
						skPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint3.ToSKPoint());
						skPath.LineTo(lottieBezierSegment.ControlPoint0.ToSKPoint());
					}
				}
				else
					switch (sklPath.DrawingDirection)
					{
						case DrawingDirection.Forward or DrawingDirection.None:
						{
							skPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint0.ToSKPoint());
							skPath.CubicTo(
								lottieBezierSegment.ControlPoint1.ToSKPoint(),
								lottieBezierSegment.ControlPoint2.ToSKPoint(),
								lottieBezierSegment.ControlPoint3.ToSKPoint());
							break;
						}

						case DrawingDirection.Reverse:
						{
							skPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint3.ToSKPoint());
							skPath.CubicTo(
								lottieBezierSegment.ControlPoint2.ToSKPoint(),
								lottieBezierSegment.ControlPoint1.ToSKPoint(),
								lottieBezierSegment.ControlPoint0.ToSKPoint());
							break;
						}
					}
			}

			// Closing follows the path data's own flag, so open strokes stay open.
			if (sklPath.Data.CurrentValue.IsClosed)
				skPath.Close();

			return skPath;
		}

		/// <summary>
		/// Unlike SklPath, a mask is always traced forward and always closed, whatever its data's
		/// closed flag says.
		/// </summary>
		public static SKPath ToSkPath(this SklMask sklMask)
		{
			var sKPath = new SKPath();

			foreach (var lottieBezierSegment in sklMask.Points.CurrentValue.BezierSegments)
			{
				if (lottieBezierSegment.IsALine)
				{
					sKPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint0.ToSKPoint());
					sKPath.LineTo(lottieBezierSegment.ControlPoint3.ToSKPoint());
				}
				else
				{
					sKPath.PathMoveToPointIfNecessary(lottieBezierSegment.ControlPoint0.ToSKPoint());
					sKPath.CubicTo(
						lottieBezierSegment.ControlPoint1.ToSKPoint(),
						lottieBezierSegment.ControlPoint2.ToSKPoint(),
						lottieBezierSegment.ControlPoint3.ToSKPoint());
				}
			}

			sKPath.Close();

			return sKPath;
		}

		/// <summary>
		/// Lottie's Projected cap extends past the end of the line, as Skia's Square does; unknown
		/// values throw.
		/// </summary>
		public static SKStrokeCap ToSKStrokeCap(this LineCapType lineCapType)
		{
			return lineCapType switch
			{
				LineCapType.Butt => SKStrokeCap.Butt,
				LineCapType.Round => SKStrokeCap.Round,
				LineCapType.Projected => SKStrokeCap.Square,
				_ => throw new ArgumentOutOfRangeException(nameof(lineCapType), lineCapType, null)
			};
		}

		public static SKStrokeJoin ToSKStrokeJoin(this LineJoinType lineJoinType)
		{
			return lineJoinType switch
			{
				LineJoinType.Bevel => SKStrokeJoin.Bevel,
				LineJoinType.Miter => SKStrokeJoin.Miter,
				LineJoinType.Round => SKStrokeJoin.Round,
				_ => throw new ArgumentOutOfRangeException(nameof(lineJoinType), lineJoinType, null)
			};
		}

		/// <summary>
		/// Starts a new contour only when the point lies more than 0.0001 from the path's last
		/// point. A segment that begins where the previous one ended continues the same contour,
		/// and a gap opens a new one.
		/// </summary>
		private static void PathMoveToPointIfNecessary(this SKPath skPath, SKPoint skPoint)
		{
			if (SKPoint.Distance(skPath.LastPoint, skPoint) > 0.0001)
			{
				skPath.MoveTo(skPoint);
			}
		}

		public static SklPathGeometry ToSklPathGeometry(this PathGeometry pathGeometry)
		{
			return new SklPathGeometry(pathGeometry.BezierSegments.ToList(), pathGeometry.IsClosed);
		}

		/// <summary>
		/// Converts the initial value and every keyframe value with the same converter; frame
		/// numbers, spatial beziers and easing carry over unchanged through KeyFrameConvert.
		/// </summary>
		public static Animatable<TTo> AnimatableConvert<TFrom, TTo>(this Animatable<TFrom> from, Func<TFrom, TTo> converter)
			where TFrom : IEquatable<TFrom>
			where TTo : IEquatable<TTo>
		{
			var keyFrames = from.KeyFrames.Select(v => KeyFrameConvert(v, converter)).ToArray();

			return new Animatable<TTo>(converter.Invoke(@from.InitialValue), keyFrames);
		}

		public static KeyFrame<TTo> KeyFrameConvert<TFrom, TTo>(this KeyFrame<TFrom> from, Func<TFrom, TTo> converter)
			where TFrom : IEquatable<TFrom>
			where TTo : IEquatable<TTo>
		{
			return new KeyFrame<TTo>(from.Frame, converter.Invoke(from.Value), from.SpatialBezier, from.Easing);
		}
	}
}
