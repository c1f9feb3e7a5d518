// Replacement for the Zen helper library: the three palette colours the mod calls by these names.
namespace Zen.Lib;

public partial class UIColor
{
    public static readonly UIColor ValheimTooltipTitle = new("FFA726");
    public static readonly UIColor ValheimYellow = new("FFCB30");
    public static readonly UIColor ValheimBeige = new("D8C8A8");
}
