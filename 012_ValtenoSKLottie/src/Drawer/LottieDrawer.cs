/*
 * Renders a parsed Lottie composition onto a SkiaSharp canvas, using the values each layer already
 * holds for its current frame. DrawSklLottieComposition clears, clips and scales the canvas, then
 * walks the layer list. Each layer that is in range and visible is drawn in one of three ways:
 * straight onto the canvas, through one pooled offscreen bitmap when it has a non-default blend
 * mode, or as a content and matte pair composited through two pooled bitmaps. Drawing a layer
 * applies the transforms of its parent chain and then its masks, and dispatches on the layer kind:
 * precomps recurse into the layer collection they reference, and shape layers walk their groups in
 * content order. Opacity travels down as a running product and is folded into paint alpha or
 * gradient colours only at draw time.
 */
using CommunityToolkit.WinUI.Lottie.Animatables;
using CommunityToolkit.WinUI.Lottie.LottieData;
using static CommunityToolkit.WinUI.Lottie.LottieData.Layer;
using MoreLinq;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Valteno.SKLottie.Assets;
using Valteno.SKLottie.Content;
using Valteno.SKLottie.Layers;

namespace Valteno.SKLottie.Drawer
{
    public static class LottieDrawer
    {
        private static bool _canDebug = false;

        /// <summary>
        /// Entry point for one frame. Each layer's CurrentFrame and animated CurrentValue are read
        /// as they stand; only precomp assets get their frame set here, so the caller must advance
        /// the composition first. The same DrawingBuffers pool is handed to every nested draw that
        /// needs an offscreen bitmap.
        /// </summary>
        public static void DrawSklLottieComposition(SKCanvas canvas, SklLottieComposition sklLottieComposition, DrawingBuffers drawingBuffers, float scale = 1f, bool clearCanvas = true)

        {
            // Passing false lets the caller draw the composition over content already on the
            // canvas instead of over a cleared surface.
            if (clearCanvas)
            {
                canvas.Clear();
            }

            // The output scale is stored on the shared buffer pool before any layer is drawn or
            // any buffer is taken.
            drawingBuffers.Scale = scale;
            // The bounds are in device pixels. For example, a 512 by 256 composition at scale 0.5
            // gives a clip of 256 by 128.
            var lottieBounds = new SKRect(0, 0, (float)(sklLottieComposition.Width * scale), (float)(sklLottieComposition.Height * scale));
            using var skPath = new SKPath();
            skPath.AddRect(lottieBounds);
            // The clip is set before canvas.Scale, so it stays in scaled pixels, and antialiasing
            // is off, so the edge is hard. Nothing a layer draws can land outside the
            // composition's scaled area.
            canvas.ClipPath(skPath, SKClipOperation.Intersect, false);
            // From here on, every layer transform, path and rectangle is given in composition
            // units.
            canvas.Scale(scale, scale);
            // The top level starts with an inherited opacity of 1. Nested precomps and groups
            // multiply their own opacity into this value.
            DrawSklLayers(canvas, drawingBuffers, sklLottieComposition.Layers, sklLottieComposition.AssetDictionary, scale, 1.0d);
        }

        /// <summary>
        /// Draws a list of layers in list order, so later entries paint over earlier ones. It is
        /// used for the root layers and, recursively, for each precomp's layers.
        /// </summary>
        private static void DrawSklLayers(SKCanvas canvas, DrawingBuffers drawingBuffers, List<SklLayer> layers, Dictionary<string, SklAsset> assetDictionary, float scale, double transformOpacity)
        {
            // Restores the canvas state that was saved when the list began, once every layer in
            // the list is drawn.
            using (new SKAutoCanvasRestore(canvas))
            {
                layers.ForEach(sklLayer =>
                {
                    // Both bounds are inclusive. With InPoint 10 and OutPoint 60, frames 10
                    // through 60 are drawn, and frame 60.5 or 9 is skipped.
                    if (sklLayer.CurrentFrame < sklLayer.InPoint || sklLayer.CurrentFrame > sklLayer.OutPoint)
                    {
                        return;
                    }

                    if (!sklLayer.IsVisible || sklLayer.IsHidden)
                    {
                        return;
                    }

                    // A matte composite stands for a content layer paired with its matte layer. It
                    // is handled as a whole here and never reaches the blend-mode check below.
                    if (sklLayer is MatteCompositeLayer matteCompositeLayer)
                    {
                        DrawMatteCompositeLayer(canvas, drawingBuffers, assetDictionary, matteCompositeLayer, sklLayer, scale, transformOpacity);
                        return;
                    }

                    // SrcOver is ordinary painting, so the layer can go straight onto the canvas.
                    // Any other mode needs the layer isolated in its own bitmap first, so the mode
                    // can apply to the layer as one image.
                    if (sklLayer.BlendMode == SKBlendMode.SrcOver)
                    {
                        DrawSklLayer(canvas, sklLayer, drawingBuffers, assetDictionary, scale, transformOpacity);
                    }
                    else
                    {
                        DrawBlendedLayer(canvas, drawingBuffers, assetDictionary, sklLayer, scale, transformOpacity);
                    }
                });
            }
        }

        /// <summary>
        /// Composites a content layer through its matte layer. The pair is rendered into two
        /// separate bitmaps in device space, and the matte bitmap then masks the content bitmap
        /// before the result is copied onto the canvas.
        /// </summary>
        private static void DrawMatteCompositeLayer(SKCanvas canvas, DrawingBuffers drawingBuffers, Dictionary<string, SklAsset> assetDictionary, MatteCompositeLayer matteCompositeLayer, SklLayer sklLayer, float scale, double transformOpacity)
        {
            // The matte counts as absent when its frame is outside its in/out range or when it is
            // hidden. Unlike DrawSklLayers, IsVisible is not checked here.
            if (matteCompositeLayer.SklMatteLayer.CurrentFrame < matteCompositeLayer.SklMatteLayer.InPoint || matteCompositeLayer.SklMatteLayer.CurrentFrame > matteCompositeLayer.SklMatteLayer.OutPoint || matteCompositeLayer.SklMatteLayer.IsHidden)
            {
                // An Add matte reveals content only where the matte exists, so with no matte the
                // content is not drawn at all.
                if (matteCompositeLayer.SklContentLayer.LayerMatteType == MatteType.Add)
                {
                    return;
                }

                // For any other matte type the content is shown unmasked, and it is still routed
                // through the blended path when it has a non-SrcOver blend mode.
                if (matteCompositeLayer.SklContentLayer.BlendMode != SKBlendMode.SrcOver)
                {
                    DrawBlendedLayer(canvas, drawingBuffers, assetDictionary, matteCompositeLayer.SklContentLayer, scale, transformOpacity);
                }
                else
                {
                    DrawSklLayer(canvas, matteCompositeLayer.SklContentLayer, drawingBuffers, assetDictionary, scale, transformOpacity);
                }
            }
            else
            {
                // Two pooled bitmaps are taken, one for the content and one for the matte, and
                // both are recycled in the finally block below even if drawing throws.
                var contentBitmap = drawingBuffers.GetOrCreate();

                var matteBitmap = drawingBuffers.GetOrCreate();
                try
                {
                    using (SKCanvas contentCanvas = new SKCanvas(contentBitmap))
                    {
                        contentCanvas.Clear();
                        using (new SKAutoCanvasRestore(contentCanvas))
                        {
                            // Copying the destination canvas's full matrix renders the layer at
                            // its final device position. The finished bitmap can then be laid onto
                            // the canvas at the origin with an identity matrix.
                            contentCanvas.SetMatrix(canvas.TotalMatrix);
                            DrawSklLayer(contentCanvas, matteCompositeLayer.SklContentLayer, drawingBuffers, assetDictionary, scale, transformOpacity);
                        }

                        // This canvas is created outside a using statement and released in the
                        // finally block that matches this try.
                        var matteCanvas = new SKCanvas(matteBitmap);
                        try
                        {
                            matteCanvas.Clear();
                            using (new SKAutoCanvasRestore(matteCanvas))
                            {
                                matteCanvas.SetMatrix(canvas.TotalMatrix);
                                DrawSklLayer(matteCanvas, matteCompositeLayer.SklMatteLayer, drawingBuffers, assetDictionary, scale, transformOpacity);
                            }

                            // The blend mode comes from the composite layer's own matte type.
                            // DstIn keeps content only where the matte has alpha, and DstOut keeps
                            // content only where it has none. Any other matte type throws
                            // NotSupportedException.
                            SKBlendMode sKBlendMode = sklLayer.LayerMatteType switch
                            {
                                MatteType.Add => SKBlendMode.DstIn,
                                MatteType.Invert => SKBlendMode.DstOut,
                                _ => throw new NotSupportedException("未知的蒙版模式."),
                            };

                            // Drawing the matte onto the content bitmap with DstIn or DstOut
                            // changes only the content's alpha. The matte's colours never show.
                            using (SKPaint paint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High })
                            {
                                paint.BlendMode = sKBlendMode;
                                contentCanvas.DrawBitmap(matteBitmap, 0, 0, paint);
                            }

                            using (SKPaint paint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High })
                            {
                                using (new SKAutoCanvasRestore(canvas))
                                {
                                    // The bitmap already holds device-space pixels, so the matrix
                                    // is reset to avoid applying the transform twice. The clip
                                    // remains in effect, and the saved matrix comes back
                                    // afterwards.
                                    canvas.ResetMatrix();
                                    canvas.DrawBitmap(contentBitmap, 0, 0, paint);
                                }
                            }
                        }
                        finally { matteCanvas?.Dispose(); }
                    }
                }
                finally
                {
                    // Both bitmaps go back to the pool once the result has been copied onto the
                    // canvas.
                    drawingBuffers.Recycle(contentBitmap);
                    drawingBuffers.Recycle(matteBitmap);

                }
            }
        }

        /// <summary>
        /// Renders one layer into a pooled bitmap, then draws that bitmap onto the canvas using the
        /// layer's blend mode. This makes the mode act on the whole layer image rather than on each
        /// primitive separately.
        /// </summary>
        private static void DrawBlendedLayer(SKCanvas canvas, DrawingBuffers drawingBuffers, Dictionary<string, SklAsset> assetDictionary, SklLayer sklLayer, float scale, double transformOpacity)
        {
            var layerBitmap = drawingBuffers.GetOrCreate();

            try
            {
                using (var layerCanvas = new SKCanvas(layerBitmap))
                {
                    // The pooled bitmap may still hold pixels from an earlier use, so it is
                    // cleared before the layer is drawn into it.
                    layerCanvas.Clear();
                    // The buffer canvas keeps its own default matrix. The layer is drawn only with
                    // its own and its parents' transforms, and not with the destination canvas's
                    // scale.
                    DrawSklLayer(layerCanvas, sklLayer, drawingBuffers, assetDictionary, scale, transformOpacity);

                    using (var paint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High })
                    {
                        paint.BlendMode = sklLayer.BlendMode;
                        // The bitmap is drawn at the origin through the destination canvas's
                        // current matrix and clip.
                        canvas.DrawBitmap(layerBitmap, 0, 0, paint);
                    }
                }
            }
            finally
            {
                drawingBuffers.Recycle(layerBitmap);
            }
        }

        /// <summary>
        /// Draws one layer in isolation. The save and restore undo this layer's transform and mask
        /// clip, so the next sibling starts from the parent's state.
        /// </summary>
        private static void DrawSklLayer(SKCanvas canvas, SklLayer sklLayer, DrawingBuffers drawingBuffers, Dictionary<string, SklAsset> assetDictionary, float scale, double transformOpacity)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                // The transform is applied first so the mask paths, which are in layer
                // coordinates, are clipped in the same space as the layer's content.
                SetLayerTransform(canvas, sklLayer);

                SetLayerMask(canvas, sklLayer);
                // Matte composite, null and text layers draw nothing here. Null layers still
                // matter as parents, because SetLayerTransform reads their transforms.
                switch (sklLayer)
                {
                    case MatteCompositeLayer matteCompositeLayer:
                        break;
                    case SklImageLayer sklImageLayer:
                        DrawSklImageLayer(canvas, assetDictionary, transformOpacity, sklImageLayer);
                        break;
                    case SklNullLayer sklNullLayer:
                        break;
                    case SklPreCompLayer sklPreCompLayer:
                        DrawSklPreCompLayer(canvas, drawingBuffers, sklPreCompLayer, assetDictionary, scale, transformOpacity);
                        break;
                    case SklShapeLayer sklShapeLayer:
                        DrawSklShapeLayer(canvas, sklShapeLayer, transformOpacity);
                        break;
                    case SklSolidLayer sklSolidLayer:
                        DrawSklSolidLayer(canvas, sklSolidLayer, transformOpacity);
                        break;
                    case SklTextLayer sklTextLayer:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one clip from all of the layer's masks. Each mask path is appended into a single
        /// SKPath, so the clip covers the area of the combined path under its fill rule,
        /// intersected with the current clip.
        /// </summary>
        private static void SetLayerMask(SKCanvas canvas, SklLayer sklLayer)
        {
            if (sklLayer.SklMasks.Any())
            {
                SKPath skPath = null;
                foreach (var sklMask in sklLayer.SklMasks)
                {
                    if (skPath == null)
                    {
                        skPath = Factories.ToSkPath(sklMask);
                    }
                    else
                    {
                        skPath.AddPath(Factories.ToSkPath(sklMask), SKPathAddMode.Append);
                    }
                }

                if (skPath != null)
                {
                    // The antialiased intersect clip narrows everything drawn afterwards in this
                    // layer. It is undone by the restore in DrawSklLayer.
                    canvas.ClipPath(skPath, SKClipOperation.Intersect, true);
                }
            }
        }

        /// <summary>
        /// Applies the transform of every ancestor, root first, and then the layer's own transform,
        /// which yields the layer's full placement. Only transforms are inherited this way;
        /// ancestor opacity is not read here.
        /// </summary>
        private static void SetLayerTransform(SKCanvas canvas, SklLayer sklLayer)
        {
            List<SklLayer> fathers = new List<SklLayer>();

            // The walk goes from the nearest parent upward and stops at the first layer whose
            // Parent is null, so the list starts with the direct parent and ends with the root.
            for (SklLayer temp = sklLayer; temp.Parent != null; temp = temp.Parent)
            {
                fathers.Add(temp.Parent);
            }

            // Reversing the list puts the root first. Canvas transforms compose in call order, so
            // the outermost parent has to be applied before its children.
            fathers.Reverse();
            foreach (var item in fathers)
            {
                ApplySklTransform(canvas, item.SklTransform);
            }

            ApplySklTransform(canvas, sklLayer.SklTransform);
        }

        /// <summary>
        /// Draws an embedded image asset at its pixel size, with its top-left corner at the layer
        /// origin. Other asset types, or an asset with no image, draw nothing.
        /// </summary>
        private static void DrawSklImageLayer(SKCanvas canvas, Dictionary<string, SklAsset> assetDictionary, double transformOpacity, SklImageLayer sklImageLayer)
        {
            // The layer's own opacity joins the inherited product. A zero result ends the draw
            // before any asset lookup.
            transformOpacity *= sklImageLayer.SklTransform.Opacity.CurrentValue.Value;
            if (transformOpacity == 0)
            {
                return;
            }

            if (!assetDictionary.TryGetValue(sklImageLayer.RefId, out var sklAsset))
                return; // if we don't have an image, don't display anything

            // TextureImage is tried first, and SkBitmap is used only when TextureImage is null.
            if (sklAsset is SklEmbeddedImageAsset sklImageAsset)
            {
                // if we have the image, display it!
                if (sklImageAsset.TextureImage != null)
                {
                    // Opacity is applied through the paint colour's alpha, and the byte cast
                    // truncates. For example, opacity 0.5 gives 127.5, which becomes alpha 127.
                    using (var paint = new SKPaint() { IsAntialias = true, Color = SKColors.White.WithAlpha((byte)(transformOpacity * 255)), FilterQuality = SKFilterQuality.High })
                    {
                        canvas.DrawImage(sklImageAsset.TextureImage, SKRect.Create(0, 0, sklImageAsset.TextureImage.Width, sklImageAsset.TextureImage.Height), paint);
                    }

                    return;
                }

                // This is the bitmap fallback. It uses the same alpha and destination-size rule as
                // the image branch.
                if (sklImageAsset.SkBitmap != null)
                {
                    using (var paint = new SKPaint() { IsAntialias = true, Color = SKColors.White.WithAlpha((byte)(transformOpacity * 255)), FilterQuality = SKFilterQuality.High })
                    {
                        canvas.DrawBitmap(sklImageAsset.SkBitmap, SKRect.Create(0, 0, sklImageAsset.SkBitmap.Width, sklImageAsset.SkBitmap.Height), paint);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Draws a precomp by drawing the layer collection it references. Those layers are drawn on
        /// this canvas, which already carries the precomp layer's transform and mask.
        /// </summary>
        private static void DrawSklPreCompLayer(SKCanvas canvas, DrawingBuffers drawingBuffers, SklPreCompLayer sklPreCompLayer, Dictionary<string, SklAsset> assetDictionary, float scale, double transformOpacity)
        {
            if (!assetDictionary.TryGetValue(sklPreCompLayer.RefId, out var sklAsset))
                return;

            if (sklAsset is SklLayerCollectionAsset sklLayerCollectionAsset)
            {
                // The asset gets local time. For example, current frame 30 with InPoint 10 gives
                // asset frame 20. The asset object is shared, so each precomp that references it
                // overwrites this value before drawing.
                sklLayerCollectionAsset.CurrentFrame = sklPreCompLayer.CurrentFrame - sklPreCompLayer.InPoint;
                // The precomp's opacity multiplies the inherited value, so every layer inside is
                // faded by it.
                transformOpacity *= sklPreCompLayer.SklTransform.Opacity.CurrentValue.Value;
                DrawSklLayers(canvas, drawingBuffers, sklLayerCollectionAsset.Layers, assetDictionary, scale, transformOpacity);
            }
        }

        /// <summary>
        /// Fills the solid layer's rectangle with its stored paint, after folding opacity into the
        /// paint's alpha.
        /// </summary>
        private static void DrawSklSolidLayer(SKCanvas canvas, SklSolidLayer sklSolidLayer, double transformOpacity)
        {
            // The stored paint is cloned so the alpha change does not carry over into the next
            // frame's draw.
            using (var paint = sklSolidLayer.SKPaint.Clone())
            {
                var opacity = sklSolidLayer.SklTransform.Opacity.CurrentValue.Value;
                // Alpha is rewritten only when the layer's own opacity times the inherited one
                // differs from 1. For example, opacity 0.5, inherited 0.8 and color alpha 255 give
                // (byte)102.
                if (Math.Abs(transformOpacity * opacity - 1d) > 0.0001d)
                {
                    paint.Color = paint.Color.WithAlpha((byte)(transformOpacity * opacity * paint.Color.Alpha));
                }

                // The rectangle is in layer coordinates, from the origin to the layer's width and
                // height. The transform applied earlier positions it.
                canvas.DrawRect(0, 0, sklSolidLayer.Width, sklSolidLayer.Height, paint);
            }
        }

        /// <summary>
        /// A shape layer is treated as the outermost shape group, and no trim path is inherited.
        /// </summary>
        private static void DrawSklShapeLayer(SKCanvas canvas, SklShapeLayer sklShapeLayer, double transformOpacity)
        {
            DrawSklShapeGroup(canvas, sklShapeLayer, null, sklShapeLayer, transformOpacity);
        }

        /// <summary>
        /// Walks one group's contents in order. Fill, stroke and round-corner items update styles
        /// stored on the group object, and each primitive is drawn as soon as it is reached, using
        /// the styles current at that moment. This means content order decides which style a shape
        /// gets. Runs of consecutive paths are batched into one combined path.
        /// </summary>
        private static void DrawSklShapeGroup(SKCanvas canvas, SklShapeLayer sklShapeLayer, SklTrimPath currentSklTrimPath, ISklShapeGroup sklShapeGroup, double transformOpacity)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                // The layer's own transform was already applied by SetLayerTransform, so only
                // nested groups apply theirs here. Opacity is still multiplied for the layer too.
                if (sklShapeLayer != sklShapeGroup)
                {
                    ApplySklTransform(canvas, sklShapeGroup.SklTransform);
                }

                transformOpacity *= sklShapeGroup.SklTransform.Opacity.CurrentValue.Value;

                // A group's trim path covers the whole group, wherever it sits in the contents.
                // When a group has none, it keeps the one passed down from its parent.
                var tempSklTrimPath = sklShapeGroup.Contents.FirstOrDefault(v => v is SklTrimPath);
                if (tempSklTrimPath != null)
                {
                    currentSklTrimPath = (SklTrimPath)tempSklTrimPath;
                }

                // Pending SklPath items are collected in this list until a non-path item or the
                // end of the group flushes them.
                var tempPathList = new List<SklPath>();
                foreach (SklShapeLayerContent shapeLayerContent in sklShapeGroup.Contents)
                {
                    if (!DrawContent(canvas, sklShapeLayer, currentSklTrimPath, sklShapeGroup, shapeLayerContent, tempPathList, transformOpacity))
                    {
                        // An invisible content item is skipped; later items, pending paths and
                        // the style reset below still run.
                        continue;
                    }
                }

                // Flushes paths left at the end of the group, using the styles in force after the
                // last content item.
                if (tempPathList.Any())
                {
                    DrawSklPaths(canvas, tempPathList, sklShapeGroup, currentSklTrimPath, transformOpacity);
                    tempPathList.Clear();
                }

                // The styles live on shared group objects, so they are cleared here. The next walk
                // of this group starts empty, apart from whatever a parent copies in before
                // recursing.
                sklShapeGroup.SklShapeFill = null;
                sklShapeGroup.SklSolidColorStroke = null;
                sklShapeGroup.SklRoundCorners = null;
            }
        }

        /// <summary>
        /// Handles one content item. It returns false only when the item is invisible, and true in
        /// every other case.
        /// </summary>
        private static bool DrawContent(SKCanvas canvas, SklShapeLayer sklShapeLayer, SklTrimPath currentSklTrimPath, ISklShapeGroup sklShapeGroup, SklShapeLayerContent shapeLayerContent, List<SklPath> tempPathList, double transformOpacity)
        {
            if (!shapeLayerContent.IsVisible)
            {
                return false;
            }

            // Pending paths are drawn before a non-path item is processed. They therefore keep the
            // styles that were in force before this item can change them.
            if (!(shapeLayerContent is SklPath) && tempPathList.Any())
            {
                DrawSklPaths(canvas, tempPathList, sklShapeGroup, currentSklTrimPath, transformOpacity);
                tempPathList.Clear();
            }

            switch (shapeLayerContent)
            {
                case SklSolidColorStroke sklSolidColorStroke:
                    sklShapeGroup.SklSolidColorStroke = sklSolidColorStroke;
                    break;
                case SklRoundCorners sklRoundCorners:
                    sklShapeGroup.SklRoundCorners = sklRoundCorners;
                    break;
                case SklShapeFill sklShapeFill:
                    // A fill with zero opacity is not stored, so the group keeps the fill it
                    // already held.
                    if (sklShapeFill.Opacity.CurrentValue.Value == 0)
                    {
                        break;
                    }

                    sklShapeGroup.SklShapeFill = sklShapeFill;
                    break;
                case SklMergePaths sklMergePaths:
                    // A merge-paths item is drawn immediately as its own combined shape with the
                    // current styles.
                    DrawSklMergePaths(canvas, sklMergePaths, sklShapeGroup, currentSklTrimPath, transformOpacity);
                    break;
                case SklPath sklPath:
                    tempPathList.Add(sklPath);
                    break;
                case SklRectangle sklRectangle:
                    DrawSklRectangle(canvas, sklRectangle, sklShapeGroup, currentSklTrimPath, transformOpacity);
                    break;
                case SklTrimPath:
                    break;
                case SklPolystar sklPolystar:
                    DrawSklPolystar(canvas, sklPolystar, sklShapeGroup, currentSklTrimPath, transformOpacity);
                    break;
                case SklEllipse sklEllipse:
                    DrawSklEllipse(canvas, sklShapeLayer, sklEllipse, sklShapeGroup, currentSklTrimPath, transformOpacity);
                    break;
                // A nested group inherits the parent's current fill, stroke and round corners by
                // copy. It can override them during its own walk without touching the parent, and
                // it clears its own copies when it finishes.
                case SklShapeGroup sklContentShapeGroup:
                    sklContentShapeGroup.SklShapeFill = sklShapeGroup.SklShapeFill;
                    sklContentShapeGroup.SklSolidColorStroke = sklShapeGroup.SklSolidColorStroke;
                    sklContentShapeGroup.SklRoundCorners = sklShapeGroup.SklRoundCorners;
                    DrawSklShapeGroup(canvas, sklShapeLayer, currentSklTrimPath, sklContentShapeGroup, transformOpacity);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Builds a polygon or star from its animated values, placing vertices on a circle around
        /// Position. The shape is then drawn with the group's styles.
        /// </summary>
        private static void DrawSklPolystar(SKCanvas canvas, SklPolystar sklPolystar, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            // The point count is truncated to an integer. A count of 0 gives an infinite angle,
            // the loop does not run, and the path is empty.
            var points = (int)sklPolystar.Points.CurrentValue;
            // For example, 5 points give 72° and 7 points give 51.43°.
            var angle = 360.0 / points;

            var position = sklPolystar.Position.CurrentValue;
            var outerRadius = sklPolystar.OuterRadius.CurrentValue;
            var innerRadius = sklPolystar.InnerRadius?.CurrentValue;
            var rotation = sklPolystar.Rotation.CurrentValue;

            List<SKPoint> pointList = new List<SKPoint>();

            for (int i = 0; i < points; i++)
            {
                // Vertices start at -90°, which is straight up because y grows downward, offset by
                // Rotation. With 5 points and no rotation, the outer vertices sit at -90, -18, 54,
                // 126 and 198 degrees.
                var pointXY = GetPointIsOnCircle(position.X, position.Y, outerRadius, angle * i - 90 + rotation);
                pointList.Add(new SKPoint((float)pointXY.X, (float)pointXY.Y));

                if (innerRadius.HasValue)
                {
                    // When an inner radius exists, an inner vertex sits halfway between each pair
                    // of outer vertices, which turns the polygon into a star. In the 5-point case
                    // these are -54, 18, 90, 162 and 234 degrees.
                    var pointInnerXY = GetPointIsOnCircle(position.X, position.Y, innerRadius.Value, angle * (i + 0.5) - 90 + rotation);
                    pointList.Add(new SKPoint((float)pointInnerXY.X, (float)pointInnerXY.Y));
                }
            }

            var skPath = new SKPath();
            // Passing true closes the outline back to the first vertex.
            skPath.AddPoly(pointList.ToArray(), true);

            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, skPath, true);
        }

        /// <summary>
        /// Converts a polar position to x and y, with the angle in degrees. For example, centre (0,
        /// 0), radius 10 and angle -90 give about (0, -10), which is the top of the circle on
        /// screen.
        /// </summary>
        public static (double X, double Y) GetPointIsOnCircle(double centerX, double centerY, double radius, double angle)
        {
            return (centerX + Math.Cos(AngleToRadian(angle)) * radius, centerY + Math.Sin(AngleToRadian(angle)) * radius);
        }

        /// <summary>
        /// Converts degrees to radians. For example, 180 gives π and 90 gives π/2.
        /// </summary>
        public static double AngleToRadian(double angle)
        {
            return angle / 180 * Math.PI;
        }

        /// <summary>
        /// Builds a rectangle from its centre and size. The corner radius comes from the
        /// rectangle's own roundness if that is non-zero, otherwise from the group's round-corners
        /// item, otherwise the corners are square.
        /// </summary>
        private static void DrawSklRectangle(SKCanvas canvas, SklRectangle sklRectangle, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            var position = sklRectangle.Position.CurrentValue;
            var size = sklRectangle.Size.CurrentValue;

            // Position is the centre. For example, position (50, 50) and size (20, 10) give left
            // 40, top 45, width 20 and height 10.
            var rect = SKRect.Create((float)(position.X - (size.X / 2)), (float)(position.Y - (size.Y / 2)), (float)size.X, (float)size.Y);

            var skPath = new SKPath();

            if (sklRectangle.Roundness.CurrentValue != 0)
            {
                SKRoundRect skRectRound = new SKRoundRect(rect, (float)sklRectangle.Roundness.CurrentValue);
                // Reverse maps to counter-clockwise. The direction changes where a trim starts and
                // how the winding fill rule treats overlaps.
                skPath.AddRoundRect(skRectRound, sklRectangle.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);
            }
            else
            {
                if (sklShapeGroup.SklRoundCorners != null)
                {
                    SKRoundRect skRectRound = new SKRoundRect(rect, (float)sklShapeGroup.SklRoundCorners.Radius.CurrentValue);
                    skPath.AddRoundRect(skRectRound, sklRectangle.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);
                }
                else
                {
                    skPath.AddRect(rect, sklRectangle.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);
                }
            }

            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, skPath, true);
        }

        /// <summary>
        /// Builds an ellipse centred on Position. Width and height are swapped and then rotated
        /// -90° about the centre, so the final shape is size.X wide and size.Y tall. The rotation
        /// also moves the point where the contour begins, which affects trimming.
        /// </summary>
        private static void DrawSklEllipse(SKCanvas canvas, SklShapeLayer sklShapeLayer, SklEllipse sklEllipse, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            var position = sklEllipse.Position.CurrentValue;
            var size = sklEllipse.Diameter.CurrentValue;

            var skPath = new SKPath();
            skPath.AddOval(SKRect.Create((float)(position.X - (size.Y / 2)), (float)(position.Y - (size.X / 2)), (float)size.Y, (float)size.X), sklEllipse.DrawingDirection == DrawingDirection.Reverse ? SKPathDirection.CounterClockwise : SKPathDirection.Clockwise);
            skPath.Transform(SKMatrix.CreateRotationDegrees(-90, (float)position.X, (float)position.Y));

            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, skPath, true);
        }

        /// <summary>
        /// Combines the shapes of a merge-paths item in order, starting from the first. Merge mode
        /// XORs each following shape into the result, and Add mode unions it. For any other mode
        /// the result is just the first shape.
        /// </summary>
        private static void DrawSklMergePaths(SKCanvas canvas, SklMergePaths sklMergePaths, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            var skPaths = sklMergePaths.Shapes.Select(v => Factories.ToSkPath(v)).ToList();

            // With no shapes there is nothing to merge, and nothing is drawn.
            if (!skPaths.Any())
            {
                return;
            }

            var resultSkPath = skPaths.First();
            skPaths.Skip(1).ForEach(v =>
            {
                switch (sklMergePaths.Mode)
                {
                    case MergePaths.MergeMode.Merge:
                        // SKPath.Op returns null when the operation cannot be computed. In that
                        // case the merge stops with an ApplicationException.
                        resultSkPath = resultSkPath.Op(v, SKPathOp.Xor);
                        if (resultSkPath == null)
                        {
                            throw new ApplicationException("路径合成错误.");
                        }
                        break;
                    case MergePaths.MergeMode.Add:
                        resultSkPath = resultSkPath.Op(v, SKPathOp.Union);
                        break;
                    default:
                        break;
                }
            });

            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, resultSkPath, true);
        }

        /// <summary>
        /// Draws a batch of consecutive SklPath items as one combined path. Overlapping sub-paths
        /// can then cut holes according to the fill rule, instead of each being painted separately.
        /// </summary>
        private static void DrawSklPaths(SKCanvas canvas, List<SklPath> sklPaths, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            if (sklPaths.Count == 0)
            {
                return;
            }

            var firstSklPath = sklPaths.First();
            // Only the first path's closed flag is used for the whole batch. It controls how the
            // trim length is measured.
            var pathIsClosed = firstSklPath.Data.CurrentValue.IsClosed;
            SKPath resultSkPath;
            if (sklPaths.Count == 1)
            {
                resultSkPath = Factories.ToSkPath(firstSklPath);
            }
            else
            {
                var skPaths = sklPaths.Select(v => Factories.ToSkPath(v)).ToList();
                resultSkPath = new SKPath();
                // Sub-paths are appended as separate contours, so no extra line joins one path to
                // the next.
                skPaths.ForEach(v => resultSkPath.AddPath(v, SKPathAddMode.Append));
            }

            if (sklShapeGroup.SklShapeFill != null)
            {
                // The fill type, such as even-odd or winding, comes from the group's current fill.
                // Without a fill, the path keeps its default fill type.
                resultSkPath.FillType = sklShapeGroup.SklShapeFill.FillType;
            }

            //1.path fill
            //2.stroke trim
            //3.stroke
            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, resultSkPath, pathIsClosed);
        }

        /// <summary>
        /// Draws a single SklPath on its own, following the same fill-then-stroke route as
        /// DrawSklPaths.
        /// </summary>
        private static void DrawSklPath(SKCanvas canvas, SklPath sklPath, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity)
        {
            var pathIsClosed = sklPath.Data.CurrentValue.IsClosed;

            var skPath = Factories.ToSkPath(sklPath);
            DrawSkPath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, skPath, pathIsClosed);
        }

        /// <summary>
        /// The central draw step for every primitive. A zero opacity skips both fill and stroke.
        /// </summary>
        private static void DrawSkPath(SKCanvas canvas, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity, SKPath skPath, bool pathIsClosed)
        {
            if (transformOpacity == 0)
            {
                return;
            }

            // The fill is drawn first, so the stroke lies on top of it.
            FillPath(canvas, sklShapeGroup, transformOpacity, skPath);
            StrokePath(canvas, sklShapeGroup, sklTrimPath, transformOpacity, skPath, pathIsClosed);
        }

        /// <summary>
        /// Strokes the path with the group's current stroke. A trim path, when present, is turned
        /// into a path effect and combined with any dash the stroke paint already carries.
        /// </summary>
        private static void StrokePath(SKCanvas canvas, ISklShapeGroup sklShapeGroup, SklTrimPath sklTrimPath, double transformOpacity, SKPath skPath, bool pathIsClosed)
        {
            if (sklShapeGroup.SklSolidColorStroke == null)
            {
                return;
            }

            // A stroke with zero width draws nothing. Skia would otherwise draw a hairline for
            // width 0.
            if (sklShapeGroup.SklSolidColorStroke.StrokeWidth.CurrentValue == 0)
            {
                return;
            }

            if (transformOpacity == 0)
            {
                return;
            }

            var needDraw = true;
            SKPathEffect sKPathEffect = null, composedEffect = null;
            if (sklTrimPath != null)
            {
                var start = (float)sklTrimPath.Start.CurrentValue.Value;
                var end = (float)sklTrimPath.End.CurrentValue.Value;
                var offset = (float)sklTrimPath.Offset.CurrentValue.Degrees;

                // When start and end are equal within 0.0001, the visible part is empty, so the
                // stroke is skipped entirely.
                if (Math.Abs(start - end) <= 0.0001d)
                {
                    needDraw = false;
                }
                else
                {
                    // The path length is passed as a delegate. It is measured only when
                    // GetSkPathEffect needs it, which is when the offset is non-zero.
                    sKPathEffect = GetSkPathEffect(() => new SKPathMeasure(skPath, pathIsClosed).Length, start, end, offset);
                }
            }

            if (!needDraw)
            {
                return;
            }

            using var paint = sklShapeGroup.SklSolidColorStroke.GetFramePaint();
            // This keeps the paint's original effect, usually a dash, so it is disposed at the end
            // of the method even after PathEffect is replaced below.
            using var dashEffect = paint.PathEffect;
            if (paint.PathEffect != null)
            {
                if (sKPathEffect != null)
                {
                    // CreateCompose applies the inner trim first and then the outer dash, so the
                    // dash pattern runs along the trimmed segment.
                    paint.PathEffect = composedEffect = SKPathEffect.CreateCompose(paint.PathEffect, sKPathEffect);
                }
            }
            else
            {
                paint.PathEffect = sKPathEffect;
            }

            if (Math.Abs(transformOpacity - 1d) > 0.0001d)
            {
                // For example, stroke alpha 200 with opacity 0.5 gives alpha 100.
                paint.Color = paint.Color.WithAlpha((byte)(transformOpacity * paint.Color.Alpha));
            }

            canvas.DrawPath(skPath, paint);
            // The dash, trim and composed effects are made for this draw alone; the paint holds its own reference.
            composedEffect?.Dispose();
            sKPathEffect?.Dispose();
        }

        /// <summary>
        /// Fills the path with the group's current fill: a solid colour, a linear gradient or a
        /// radial gradient. Inherited opacity is folded into the colours.
        /// </summary>
        private static void FillPath(SKCanvas canvas, ISklShapeGroup sklShapeGroup, double transformOpacity, SKPath skPath)
        {
            if (sklShapeGroup.SklShapeFill == null)
            {
                return;
            }

            if (transformOpacity == 0d)
            {
                return;
            }

            switch (sklShapeGroup.SklShapeFill)
            {
                case SklSolidColorFill sklSolidColorFill:
                    DrawSklSolidColorFill(canvas, transformOpacity, skPath, sklSolidColorFill);
                    break;
                case SklLinearGradientFill sklLinearGradientFill:
                    {
                        var startPoint = Factories.ToSKPoint(sklLinearGradientFill.StartPoint.CurrentValue);
                        var endPoint = Factories.ToSKPoint(sklLinearGradientFill.EndPoint.CurrentValue);
                        // The stops are sorted by offset, so colour and opacity stops interleave
                        // in position order. The colour-only list is taken from this sorted
                        // sequence.
                        var gradientStops = sklLinearGradientFill.GradientStops.CurrentValue.OrderBy(v => v.Offset).ToList();
                        var colorGradientStops = gradientStops.OfType<ColorGradientStop>().ToList();
                        // With two or more opacity stops, colour and opacity stops are merged into
                        // one list of stops. Otherwise opacity stops are ignored, and only colour
                        // stops with the fill opacity are used.
                        if (sklLinearGradientFill.GradientStops.CurrentValue.OfType<OpacityGradientStop>().ToArray().Length > 1)
                        {
                            var colors = new List<Color>();
                            var opacities = new List<double>();
                            var positions = gradientStops.Select(v => (float)v.Offset).ToArray();
                            ColorGradientStop previousColorStop = null;
                            ColorGradientStop nextColorStop = null;
                            OpacityGradientStop previousOpacityStop = null;
                            OpacityGradientStop nextOpacityStop = null;
                            // Every stop, whether colour or opacity, yields exactly one colour and
                            // one opacity. The colours, opacities and positions therefore line up
                            // index by index.
                            for (int i = 0; i < gradientStops.Count; i++)
                            {
                                // These look ahead for the nearest later stop of each kind. They
                                // are recomputed for each index.
                                nextColorStop = gradientStops.Skip(i + 1).OfType<ColorGradientStop>().FirstOrDefault();
                                nextOpacityStop = gradientStops.Skip(i + 1).OfType<OpacityGradientStop>().FirstOrDefault();
                                if (gradientStops[i] is OpacityGradientStop osg)
                                {
                                    opacities.Add(osg.Opacity.Value);
                                    previousOpacityStop = osg;
                                    // When an opacity stop has no earlier colour stop, it takes
                                    // the next colour as is. When it has no colour stop on either
                                    // side, it throws NotSupportedException.
                                    if (previousColorStop == null)
                                    {
                                        if (nextColorStop == null)
                                        {
                                            throw new NotSupportedException("无法处理的 SklLinearGradientFill,OpacityGradientStop 的前后都没有 ColorGradientStop.");
                                        }

                                        colors.Add(nextColorStop.Color);
                                    }
                                    else
                                    {
                                        if (nextColorStop != null)
                                        {
                                            // Interpolates the colour between the colour stops on
                                            // either side. For example, red at 0 and blue at 1
                                            // with an opacity stop at 0.5 give t = 0.5 and the
                                            // colour (A, 127.5, 0, 127.5).
                                            var t = (osg.Offset - previousColorStop.Offset) / (nextColorStop.Offset - previousColorStop.Offset);
                                            var a = previousColorStop.Color.A + ((nextColorStop.Color.A - previousColorStop.Color.A) * t);//中间色的透明
                                            var r = previousColorStop.Color.R + ((nextColorStop.Color.R - previousColorStop.Color.R) * t);//中间色的红色值
                                            var g = previousColorStop.Color.G + ((nextColorStop.Color.G - previousColorStop.Color.G) * t);//中间色的绿色值
                                            var b = previousColorStop.Color.B + ((nextColorStop.Color.B - previousColorStop.Color.B) * t);//中间色的蓝色值
                                            colors.Add(Color.FromArgb(a, r, g, b));
                                        }
                                        else
                                        {
                                            colors.Add(previousColorStop.Color);
                                        }
                                    }
                                }
                                else if (gradientStops[i] is ColorGradientStop csg)
                                {
                                    colors.Add(csg.Color);
                                    previousColorStop = csg;
                                    // A colour stop takes its opacity from the neighbouring
                                    // opacity stops in the same way. It takes the next one when
                                    // none comes before, and it throws when there are none at all.
                                    if (previousOpacityStop == null)
                                    {
                                        if (nextOpacityStop == null)
                                        {
                                            throw new NotSupportedException("无法处理的 SklLinearGradientFill,colorGradientStop 的前后都没有 OpacityGradientStop.");
                                        }

                                        opacities.Add(nextOpacityStop.Opacity.Value);
                                    }
                                    else
                                    {
                                        if (nextOpacityStop != null)
                                        {
                                            // For example, opacities 1 at offset 0 and 0.2 at
                                            // offset 1 give a colour stop at offset 0.25 an
                                            // opacity of 0.8.
                                            var t = (csg.Offset - previousOpacityStop.Offset) / (nextOpacityStop.Offset - previousOpacityStop.Offset);
                                            opacities.Add((t * (nextOpacityStop.Opacity.Value - previousOpacityStop.Opacity.Value)) + previousOpacityStop.Opacity.Value);
                                        }
                                        else
                                        {
                                            opacities.Add(previousOpacityStop.Opacity.Value);
                                        }
                                    }
                                }
                            }

                            // Each colour is paired with its opacity, then scaled by the fill's
                            // opacity and the inherited opacity before it becomes an SKColor.
                            var colorsArray = colors.Zip(opacities, (color, opacity) => (color, opacity)).Select(colorAndOpacity => Factories.ToSKColor(colorAndOpacity.color, colorAndOpacity.opacity * sklLinearGradientFill.Opacity.CurrentValue.Value * transformOpacity)).ToArray();
                            if (colorsArray.Length != positions.Length)
                            {
                                Debugger.Break();
                            }

                            using (var paint = new SKPaint() { IsAntialias = true })
                            {
                                // Clamp extends the first and last colours beyond the start and
                                // end points.
                                using (var skShader = SKShader.CreateLinearGradient(startPoint, endPoint, colorsArray, positions, SKShaderTileMode.Clamp))
                                {
                                    paint.Shader = skShader;
                                    canvas.DrawPath(skPath, paint);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // This is the colour-only path. Each colour stop is scaled by the
                            // fill's opacity and the inherited opacity.
                            var colorsArray = colorGradientStops.Select(v => Factories.ToSKColor(v.Color, sklLinearGradientFill.Opacity.CurrentValue.Value * transformOpacity)).ToArray();
                            var positions = colorGradientStops.Select(v => (float)v.Offset).ToArray();
                            var paint = new SKPaint()
                            {
                                IsAntialias = true,
                            };
                            using (paint)
                            {
                                using (var skShader = SKShader.CreateLinearGradient(startPoint, endPoint, colorsArray, positions, SKShaderTileMode.Clamp))
                                {
                                    paint.Shader = skShader;
                                    canvas.DrawPath(skPath, paint);
                                    return;
                                }
                            }
                        }
                    }

                case SklRadialGradientFill sklRadialGradientFill:
                    DrawSklRadialGradientFill(canvas, transformOpacity, skPath, sklRadialGradientFill);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws a radial gradient centred on the start point. The radius is the distance from the
        /// start point to the end point, and only colour stops are used.
        /// </summary>
        private static void DrawSklRadialGradientFill(SKCanvas canvas, double transformOpacity, SKPath skPath, SklRadialGradientFill sklRadialGradientFill)
        {
            var startPoint = Factories.ToSKPoint(sklRadialGradientFill.StartPoint.CurrentValue);
            var endPoint = Factories.ToSKPoint(sklRadialGradientFill.EndPoint.CurrentValue);

            // 计算两个点之间的距离  
            double distance = Math.Sqrt(Math.Pow(startPoint.X - endPoint.X, 2) + Math.Pow(startPoint.Y - endPoint.Y, 2));

            // These stops are used in the order they are stored, with no sorting by offset.
            var colorGradientStops = sklRadialGradientFill.GradientStops.CurrentValue.OfType<ColorGradientStop>().ToList();

            var colorsArray = colorGradientStops.Select(v => Factories.ToSKColor(v.Color, sklRadialGradientFill.Opacity.CurrentValue.Value * transformOpacity)).ToArray();
            var positions = colorGradientStops.Select(v => (float)v.Offset).ToArray();
            var paint = new SKPaint()
            {
                IsAntialias = true,
            };
            using (paint)
            {
                // For example, start (0, 0) and end (30, 40) give a radius of 50. Clamp keeps the
                // last colour beyond that radius.
                using var skShader = SKShader.CreateRadialGradient(startPoint, (float)distance, colorsArray, positions, SKShaderTileMode.Clamp);
                paint.Shader = skShader;
                canvas.DrawPath(skPath, paint);
            }
        }

        /// <summary>
        /// Draws a solid fill with the fill's frame paint. Alpha is scaled only when the inherited
        /// opacity differs from 1.
        /// </summary>
        private static void DrawSklSolidColorFill(SKCanvas canvas, double transformOpacity, SKPath skPath, SklSolidColorFill sklSolidColorFill)
        {
            using (var paint = sklSolidColorFill.GetFramePaint())
            {
                if (Math.Abs(transformOpacity - 1d) > 0.0001d)
                {
                    // For example, alpha 255 with opacity 0.4 gives (byte)102.
                    paint.Color = paint.Color.WithAlpha((byte)(transformOpacity * paint.Color.Alpha));
                }

                canvas.DrawPath(skPath, paint);
            }
        }

        /// <summary>
        /// Turns trim start, end and offset into a path effect. With no offset it uses a normalized
        /// trim, and with an offset it uses a dash whose phase shifts the visible segment along the
        /// path. Start and end may arrive in either order.
        /// </summary>
        private static SKPathEffect GetSkPathEffect(Func<float> getPathLength, float startValue, float endValue, float offsetDegrees)
        {
            if (offsetDegrees == 0.0f)
            {
                // CreateTrim takes fractions of the path length. For example, start 0.75 and end
                // 0.25 become the range 0.25 to 0.75.
                return SKPathEffect.CreateTrim(Math.Min(endValue, startValue), Math.Max(endValue, startValue));
            }

            var pathLength = getPathLength();

            // For example, start 0.25, end 0.75 and length 400 give a dash of 200 and a gap of
            // 200.
            var dashLength = (Math.Max(endValue, startValue) - Math.Min(endValue, startValue)) * pathLength;
            // The phase places the dash at start plus the offset fraction. With offset 90° in that
            // example, the phase is 400 - (0.25 + 0.25) × 400 = 200.
            return SKPathEffect.CreateDash(new float[] { dashLength, pathLength - dashLength }, pathLength - ((offsetDegrees / 360 + Math.Min(endValue, startValue)) * pathLength));
        }

        /// <summary>
        /// A visual aid for a path's point order. It draws a small circle at the first point, the
        /// first segment in blue and the rest in dark khaki. The path needs at least one point,
        /// because First throws on an empty array.
        /// </summary>
        private static void DrawPathHelpLine(SKCanvas canvas, SKPath skPath)
        {
            var paint = new SKPaint() { IsAntialias = true, IsStroke = true, StrokeWidth = 1, Color = SKColors.DarkKhaki };
            var firstSegmentPaint = new SKPaint() { IsAntialias = true, IsStroke = true, StrokeWidth = 1, Color = SKColors.Blue };
            canvas.DrawCircle(skPath.Points.First(), 3, paint);
            for (int i = 0; i < skPath.Points.Length - 1; i++)
            {
                canvas.DrawLine(skPath.Points[i], skPath.Points[i + 1], i == 0 ? firstSegmentPaint : paint);
            }
        }

        /// <summary>
        /// Applies a Lottie-style transform: translate, then rotate about the scaled anchor, then
        /// scale. The anchor point ends up exactly at Position.
        /// </summary>
        private static void ApplySklTransform(SKCanvas canvas, SklTransform sklTransform)
        {
            var anchor = sklTransform.Anchor.CurrentValue;
            var scalePercent = sklTransform.ScalePercent.CurrentValue;
            var rotation = sklTransform.Rotation.CurrentValue;
            var position = sklTransform.Position.CurrentValue;

            // For example, position (100, 50), anchor (10, 20) and scale 200% give a translation
            // of (80, 10). The scaled anchor (20, 40) then lands on (100, 50).
            float x = (float)(position.X - (anchor.X * scalePercent.X / 100.0));
            float y = (float)(position.Y - (anchor.Y * scalePercent.Y / 100.0));
            canvas.Translate(x, y);
            if (rotation.Radians != 0)
            {
                // Rotation pivots around the anchor in its scaled coordinates, matching the
                // translation above. A zero angle skips the call.
                canvas.RotateRadians((float)rotation.Radians, (float)(anchor.X * scalePercent.X / 100.0), (float)(anchor.Y * scalePercent.Y / 100.0));
            }

            // Scaling is skipped when both axes are within 0.0001 of 100%.
            if (Math.Abs(scalePercent.X - 100d) > 0.0001d || Math.Abs(scalePercent.Y - 100d) > 0.0001d)
            {
                canvas.Scale((float)(scalePercent.X / 100.0), (float)(scalePercent.Y / 100.0));
            }
        }

        /// <summary>
        /// Encodes a bitmap as PNG and writes it to a DebugImages folder under the application's
        /// base directory. File.OpenWrite throws if that folder does not exist.
        /// </summary>
        private static void SavePng(SKBitmap skBitmap, string name = "debug")
        {
            using SKImage skImage = SKImage.FromBitmap(skBitmap);
            using SKData skData = skImage.Encode(SKEncodedImageFormat.Png, 100);
            using FileStream skFileStream = File.OpenWrite(System.IO.Path.Join(AppDomain.CurrentDomain.BaseDirectory, "DebugImages", $"{name}.Png"));
            skData.SaveTo(skFileStream);
        }
    }
}
