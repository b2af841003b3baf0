// Stands in for the CommunityToolkit.Maui namespaces that the program's files import without using anything in them.
namespace CommunityToolkit.Maui.Core
{
    internal static class Namespace { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    internal static class Namespace { }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    internal static class Namespace { }
}

namespace CommunityToolkit.Maui.Views
{
    internal static class Namespace { }
}

namespace CommunityToolkit.Maui.Views.Mopups
{
    internal static class Namespace { }
}
