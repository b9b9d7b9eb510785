/*
 * Contract for a shape group holding optional stroke, round-corner and fill settings, a required
 * transform and a list of child contents.
 */
using System.Collections.Generic;

namespace Valteno.SKLottie.Content;

internal interface ISklShapeGroup
{
    SklSolidColorStroke? SklSolidColorStroke { get; set; }
    SklRoundCorners? SklRoundCorners { get; set; }
    SklShapeFill? SklShapeFill { get; set; }
    SklTransform SklTransform { get; set; }
    List<SklShapeLayerContent> Contents { get; }
}
