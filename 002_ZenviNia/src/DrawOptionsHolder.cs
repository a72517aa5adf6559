/// <summary>
/// Each construction stores itself in the static Instance field and creates fresh draw options.
/// </summary>
internal class DrawOptionsHolder { internal static DrawOptionsHolder Instance; internal ZenviNia.ggStructDrawRhinoOptions DrawOptions = null; public DrawOptionsHolder() { Instance = this; DrawOptions = new ZenviNia.ggStructDrawRhinoOptions(); } }
