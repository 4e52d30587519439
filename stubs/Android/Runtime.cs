// Stands in for Android.Runtime and Android.OS of Mono.Android: handle ownership, Bundle, IBinder, storage folder names.
namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }
}
