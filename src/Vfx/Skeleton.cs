using UnityEngine;
public class scrConductor : RDBase { public static scrConductor instance; }
public class scrVfxControl : RDBase { public static scrVfxControl instance; }
public class Background : RDBase {}
public class scrQuad : RDBase {}
public class RDParticleSystem : RDBase {}
public class RDImageEffectPixelate : MonoBehaviour {}
public class RDVfxRoom : RDBase {}
public static class SpriteMode {}
public static class TileType {}
public struct TilingType {}
public static class Smoke {}
public class SpriteReflection : RDBase {}
public class scrThingShake : MonoBehaviour {}
public class SpeedTrail : MonoBehaviour {}
public class BubbleMask : MonoBehaviour {}
public class WallClock : RDBase {}
public class Perspective2DSprite : MonoBehaviour {}
public class Perspective2DRoom : MonoBehaviour {}
public class RDTiledBackground : RDBase {}
public class SimpleBlit : MonoBehaviour {}
public class RDHueShift : MonoBehaviour {}
public class RDSongOffsets : ScriptableObject {}
public class RDAmbienceAudioSource : MonoBehaviour {}
