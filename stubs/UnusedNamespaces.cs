// Stand-in for plugin namespaces the game's files import but take no type from (an internal type in each, as a namespace without types is not seen from another assembly).
namespace CircularBuffer { static class Unused { } }
namespace HeavyDutyInspector { static class Unused { } }
namespace MEC { static class Unused { } }
namespace MiniJSON { static class Unused { } }
namespace Rewired.ComponentControls.Effects { static class Unused { } }
namespace SimpleJSON { static class Unused { } }
namespace tk2dRuntime.TileMap { static class Unused { } }
namespace UnityEngine.Analytics { static class Unused { } }
namespace UnityEngine.Assertions { static class Unused { } }
namespace UnityEngine.Internal { static class Unused { } }
namespace UnityEngine.SocialPlatforms { static class Unused { } }
namespace UnityEngine.SocialPlatforms.Impl { static class Unused { } }
