// The game's own namespaces that files import but take no type from.
namespace ADOFAI { }
namespace DitzyExtensions { }
namespace RDBlueprint { }
namespace RDEditor { }
namespace RDLevelEditor.Online { }
namespace RDLevelEditor.RDLevel { }
namespace RDLevelEditor.Reflection { }
namespace RDTools.Audio { }
namespace RDTools.Audio.Decoders { }
namespace RDTools.Audio.Loader { }
namespace RDTools.Crop { }
namespace RDTools.Narration { }
namespace RDTools.Narration.Legacy { }
namespace RDTools.RDText.CustomTags { }
namespace SceneNames { }
namespace StudioCore { }
