// Resource ids as Debian's aapt assigns them (from its R.java); file names mapped back to the names the code uses.
namespace TellaLor.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int abc_fade_out = 0x7f040000;
            public const int anim_slide_out_down = 0x7f040001;
            public const int fade_in = 0x7f040002;
            public const int fade_in_slow = 0x7f040003;
            public const int fade_in_slower = 0x7f040004;
            public const int fade_in_slowest = 0x7f040005;
            public const int fade_out = 0x7f040006;
            public const int fade_out_loading = 0x7f040007;
            public const int fade_out_rotating_ring = 0x7f040008;
            public const int loading_icon_fade_out = 0x7f040009;
            public const int loading_text_fade_out = 0x7f04000a;
        }

        public partial class Color
        {
            public const int Disabled = 0x7f050002;
            public const int LandedorHeader = 0x7f050000;
            public const int splashBackground_color = 0x7f050001;
        }

        public partial class Drawable
        {
            public const int abc_ic_ab_back_material = 0x7f020000;
            public const int appicon = 0x7f020001;
            public const int calling_all_players = 0x7f020002;
            public const int CIconError = 0x7f020003;
            public const int deviceicon = 0x7f020004;
            public const int ic_menu_dark = 0x7f020005;
            public const int leaveicon = 0x7f020006;
            public const int rewardsicon = 0x7f020007;
            public const int supporticon = 0x7f020008;
            public const int usericon = 0x7f020009;
        }

        public partial class Id
        {
            public const int GroupCodeEntry = 0x7f060004;
            public const int HelpEmail = 0x7f060006;
            public const int SubmitButton = 0x7f060005;
            public const int Subtitle = 0x7f060003;
            public const int Title = 0x7f060002;
            public const int error_internet_connection_card_widget_image_view = 0x7f060009;
            public const int error_internet_connection_close_ImageView = 0x7f060008;
            public const int error_internet_connection_content_view = 0x7f060007;
            public const int error_internet_connection_description_textView = 0x7f06000b;
            public const int error_internet_connection_footer_textview = 0x7f06000c;
            public const int error_internet_connection_title_textview = 0x7f06000a;
            public const int file_action_gotoactivitytracker = 0x7f060001;
            public const int logo = 0x7f06000d;
            public const int networkErrorContainer = 0x7f060000;
            public const int progress = 0x7f06000e;
            public const int progressBar = 0x7f060011;
            public const int toolbar = 0x7f06000f;
            public const int web_view = 0x7f060010;
        }

        public partial class Layout
        {
            public const int EmployerSelectLayout = 0x7f030000;
            public const int error_internet_connection = 0x7f030001;
            public const int splash_screen = 0x7f030002;
            public const int Tabbar = 0x7f030003;
            public const int Toolbar = 0x7f030004;
            public const int WebViewLayout = 0x7f030005;
        }

        public partial class String
        {
            public const int ChooseEmailClientTitle = 0x7f070012;
            public const int DialogLocationServicesButtonNo = 0x7f070016;
            public const int DialogLocationServicesButtonYes = 0x7f070015;
            public const int DialogLocationServicesMessage = 0x7f070014;
            public const int DialogLocationServicesTitle = 0x7f070013;
            public const int ProgramMigratedToPelnotecOne_Message = 0x7f07000b;
            public const int ProgramMigratedToPelnotecOne_Title = 0x7f07000a;
            public const int app_name = 0x7f070000;
            public const int cancel = 0x7f070011;
            public const int employer_select_help = 0x7f070005;
            public const int employer_select_hint = 0x7f070003;
            public const int employer_select_submit = 0x7f070004;
            public const int employer_select_subtitle = 0x7f070002;
            public const int employer_select_title = 0x7f070001;
            public const int error_internet_connection_description = 0x7f070008;
            public const int error_internet_connection_footer = 0x7f070009;
            public const int error_internet_connection_title = 0x7f070007;
            public const int error_message_http_internal_server_error = 0x7f07003b;
            public const int invalid_group_code = 0x7f070006;
            public const int maintenance_message = 0x7f07000f;
            public const int maintenance_title = 0x7f07000e;
            public const int network_error_message = 0x7f07000d;
            public const int network_error_title = 0x7f07000c;
            public const int retry = 0x7f070010;
            public const int updating0 = 0x7f070017;
            public const int updating1 = 0x7f070018;
            public const int updating10 = 0x7f070021;
            public const int updating11 = 0x7f070022;
            public const int updating12 = 0x7f070023;
            public const int updating13 = 0x7f070024;
            public const int updating14 = 0x7f070025;
            public const int updating15 = 0x7f070026;
            public const int updating16 = 0x7f070027;
            public const int updating17 = 0x7f070028;
            public const int updating18 = 0x7f070029;
            public const int updating19 = 0x7f07002a;
            public const int updating2 = 0x7f070019;
            public const int updating20 = 0x7f07002b;
            public const int updating21 = 0x7f07002c;
            public const int updating22 = 0x7f07002d;
            public const int updating23 = 0x7f07002e;
            public const int updating24 = 0x7f07002f;
            public const int updating25 = 0x7f070030;
            public const int updating26 = 0x7f070031;
            public const int updating27 = 0x7f070032;
            public const int updating28 = 0x7f070033;
            public const int updating29 = 0x7f070034;
            public const int updating3 = 0x7f07001a;
            public const int updating30 = 0x7f070035;
            public const int updating31 = 0x7f070036;
            public const int updating32 = 0x7f070037;
            public const int updating33 = 0x7f070038;
            public const int updating34 = 0x7f070039;
            public const int updating35 = 0x7f07003a;
            public const int updating4 = 0x7f07001b;
            public const int updating5 = 0x7f07001c;
            public const int updating6 = 0x7f07001d;
            public const int updating7 = 0x7f07001e;
            public const int updating8 = 0x7f07001f;
            public const int updating9 = 0x7f070020;
        }

        public partial class Style
        {
            public const int landedor_splash = 0x7f080000;
        }
    }
}
