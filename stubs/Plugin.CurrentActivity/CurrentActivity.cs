// Stand-in for the current-activity plugin: holds the activity the app says is on top.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; set; }
    }
}
