// A time warp maps 0..1 to 0..1, and the wheel hands it straight to Curve.SetTimewarp, which takes
// a Func<float, float>; so the name is that type itself.
global using TimeWarp = System.Func<float, float>;
