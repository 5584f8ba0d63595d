/*
 * Resolves named layers to indices once, when the class is first used, and builds a one-bit mask
 * from each. For example, a layer at index 8 gives a mask of 1 << 8 = 256. If a name is missing,
 * NameToLayer returns -1, and 1 << -1 sets bit 31.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class LayerInfo
{
    public static LayerMask NullMask = 0;
    public static int Touch3DLayer = LayerMask.NameToLayer("Touch3DLayer");
    public static LayerMask Touch3DLayerMask = 1 << Touch3DLayer;
    public static int UILayer = LayerMask.NameToLayer("UI");
    public static LayerMask UILayerMask = 1 << UILayer;
    public static int TouchPlane = LayerMask.NameToLayer("TouchPlane");
    public static LayerMask TouchPlaneMask = 1 << TouchPlane;
    public static int PlaneSphere = LayerMask.NameToLayer("PlaneSphere");
    public static LayerMask PlaneSphereMask = 1 << PlaneSphere;
}
