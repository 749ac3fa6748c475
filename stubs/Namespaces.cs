// Stand-in for outside namespaces that the game's files name in `using` lines but take nothing
// from (Android.Graphics, Android.Widget, Mono.Data.Sqlite, ...), and for the classes named in
// `using static` lines. A namespace is seen by another assembly only through a type in it, hence
// the empty internal classes.
namespace Android.Animation { static class Empty { } }
namespace Android.Graphics { static class Empty { } }
namespace Android.Hardware { static class Empty { } }
namespace Android.Provider { static class Empty { } }
namespace Android.Runtime { static class Empty { } }
namespace Android.Telephony { static class Empty { } }
namespace Android.Util { static class Empty { } }
namespace Android.Widget { static class Empty { } }
namespace Android.Gms.Ads.Formats { static class Empty { } }
namespace Android.Print { public sealed class PrintAttributes { } }
namespace Android.Renderscripts { public class Sampler { } }
namespace Java.IO { static class Empty { } }
namespace Xamarin.Social { static class Empty { } }
namespace Mono.Data.Sqlite { static class Empty { } }
namespace SkiaSharp.Views.Android { static class Empty { } }
namespace TouchTracking { static class Empty { } }
