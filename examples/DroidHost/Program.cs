// The host's part of the phone: starts the app as Android does (MainApplication, then the
// launcher activity) and takes the user's actions from standard input, one a line, printing
// the screen after each.
using System;
using System.Linq;
using System.Reflection;
using Android.Host;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Plugin.Connectivity;
using Plugin.Media;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using WebView = Android.Webkit.WebView;

static class Program
{
    /// <summary>
    /// Two snapshots after boot, one after a short pump and one after a longer one.
    /// </summary>
    static void Main()
    {
        Phone.Boot(typeof(TellaLor.Droid.MainApplication).Assembly);
        Phone.Pump(100);
        PrintScreen();
        Phone.Pump(2000);
        PrintScreen();
        string line;
        // Ends at end of input or on a line that is just "quit".
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // At most three parts, so typed text keeps its spaces: "type Title ab cd" gives
            // ["type", "Title", "ab cd"].
            var words = line.Trim().Split(' ', 3);
            // Empty when the line has only a command.
            var name = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                // Does nothing here; the shared tail below reprints the screen.
                case "screen":
                    break;
                case "tap":
                    // Everything after "tap ", so names may contain spaces.
                    Tap(line.Trim().Substring(4));
                    break;
                case "type":
                    // An Android text view wins; otherwise an Entry among the open drawer's
                    // elements.
                    if (Phone.Find(name) is TextView field)
                        field.Text = words.Length > 2 ? words[2] : "";
                    else if (FormsElements().FirstOrDefault(e => e.name == name).element is Entry entry)
                        entry.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "go":
                    (Phone.Find(name) as TextView)?.OnEditorAction(ImeAction.Go);
                    break;
                case "back":
                    Phone.Back();
                    break;
                case "submit":
                    Phone.Find<WebView>()?.SubmitForm(line.Trim().Substring(7));
                    break;
                case "link":
                    Phone.Find<WebView>()?.FollowLink(name);
                    break;
                case "offline":
                case "online":
                    // Sets the phone and the connectivity plugin together, so both see the same
                    // state and the plugin can raise its change event.
                    Phone.Online = words[0] == "online";
                    CrossConnectivity.Device.SetConnected(Phone.Online);
                    break;
                case "photo":
                    // The same path serves the phone and the media plugin's next photo pick.
                    Phone.PhotoPath = CrossMedia.NextPhotoPath = line.Trim().Substring(6);
                    break;
                default:
                    Console.WriteLine("commands: screen, tap NAME, type NAME TEXT, go NAME, back, submit FIELD=VALUE&..., link URL, offline, online, photo PATH, quit");
                    // Unknown commands print help and skip the pump and reprint.
                    continue;
            }
            // Every handled command pumps the phone and then prints the screen.
            Phone.Pump(1000);
            PrintScreen();
        }
    }

    /// <summary>
    /// A dialog button by its text, else a view by id name, description or text, else a Forms
    /// element by x:Name or text.
    /// </summary>
    static void Tap(string name)
    {
        // Search order: an open dialog's button, then an Android view, then a Forms element.
        var dialog = Phone.Dialog;
        if (dialog != null && dialog.Buttons.Contains(name))
        {
            dialog.Tap(name);
            return;
        }
        // Case-insensitive match on id name, content description or shown text; the first match is
        // clicked.
        var view = Phone.Views.FirstOrDefault(v => Is(name, v.IdName, v.ContentDescription, (v as TextView)?.Text));
        if (view != null)
        {
            view.PerformClick();
            return;
        }
        var element = FormsElements().FirstOrDefault(e => Is(name, e.name, Text(e.element))).element;
        if (element is Button button)
        {
            ((IButtonController)button).SendClicked();
            return;
        }
        // Walks up the parents to the first tap recognizer, so tapping a label inside a tappable
        // layout fires the layout's tap.
        for (var target = element; target != null; target = target.Parent as Xamarin.Forms.View)
        {
            var tap = target.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                tap.SendTapped(target);
                return;
            }
        }
        Console.WriteLine("nothing to tap: " + name);
    }

    static bool Is(string name, params string[] candidates) => candidates.Any(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Text of a button, label or entry, or a URI image's address; any other element gives null.
    /// </summary>
    static string Text(Element element) => (element as Button)?.Text ?? (element as Label)?.Text ?? (element as Entry)?.Text
        ?? ((element as Image)?.Source as UriImageSource)?.Uri.ToString();

    /// <summary>
    /// The visible Forms elements of the app's pages, the drawer's only while it is open.
    /// </summary>
    static (string name, Xamarin.Forms.View element)[] FormsElements()
    {
        // Empty unless the main page is a MasterDetailPage with its drawer open.
        var root = Application.Current?.MainPage as MasterDetailPage;
        if (root == null || !root.IsPresented)
            return new (string, Xamarin.Forms.View)[0];
        // XAML x:Name creates non-public fields, so the master page's View-typed fields pair each
        // name with its element.
        var names = root.Master.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => typeof(Xamarin.Forms.View).IsAssignableFrom(f.FieldType))
            .Select(f => (f.Name, f.GetValue(root.Master))).ToList();
        // Keeps views that are visible along with all their View ancestors. Each is named by the
        // field holding that same instance, or null when none does.
        return ((IElementController)root.Master).LogicalChildren.SelectMany(Descendants)
            .Where(v => v.IsVisible && Ancestors(v).All(a => a.IsVisible))
            .Select(v => (names.FirstOrDefault(n => n.Item2 == v).Name, v)).ToArray();
    }

    /// <summary>
    /// Depth-first, with each element coming before its children.
    /// </summary>
    static System.Collections.Generic.IEnumerable<Xamarin.Forms.View> Descendants(Element element)
    {
        if (element is Xamarin.Forms.View view)
            yield return view;
        foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Descendants))
            yield return child;
    }

    /// <summary>
    /// Stops at the first parent that is not a View, such as the page.
    /// </summary>
    static System.Collections.Generic.IEnumerable<Xamarin.Forms.View> Ancestors(Element element)
    {
        for (var parent = element.Parent as Xamarin.Forms.View; parent != null; parent = parent.Parent as Xamarin.Forms.View)
            yield return parent;
    }

    static void PrintScreen()
    {
        // A header naming the current activity's type.
        Console.WriteLine("== " + Phone.CurrentActivity?.GetType().Name);
        foreach (var view in Phone.Views)
        {
            var text = view as TextView;
            // Lists only views with an id, a description or non-empty text, marking errors and
            // disabled views.
            if (view.IdName != null || view.ContentDescription != null || !string.IsNullOrEmpty(text?.Text))
                Console.WriteLine($"  [{view.IdName ?? view.ContentDescription}] {view.GetType().Name} \"{text?.Text}\"{(text?.Error != null ? " error: " + text.Error : "")}{(view.Enabled ? "" : " (disabled)")}");
        }
        var web = Phone.Find<WebView>();
        if (web != null)
            Console.WriteLine($"  web: {web.Url} \"{web.Title}\"");
        foreach (var (name, element) in FormsElements())
        {
            // Drawer elements without text are left out.
            if (Text(element) != null)
                Console.WriteLine($"  drawer [{name}] {element.GetType().Name} \"{Text(element)}\"");
        }
        if (Phone.Dialog != null)
            Console.WriteLine("  dialog: " + Phone.Dialog);
    }
}
