#pragma warning disable 1591

namespace JalvoRix.Droid {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public class String {
			
			// aapt resource value: 0x7f0c0009
			public const int abc_action_bar_home_description = 2131558409;
			
			// aapt resource value: 0x7f0c000a
			public const int abc_action_bar_up_description = 2131558410;
			
			// aapt resource value: 0x7f0c000b
			public const int abc_action_menu_overflow_description = 2131558411;
			
			// aapt resource value: 0x7f0c000c
			public const int abc_action_mode_done = 2131558412;
			
			// aapt resource value: 0x7f0c000d
			public const int abc_activity_chooser_view_see_all = 2131558413;
			
			// aapt resource value: 0x7f0c000e
			public const int abc_activitychooserview_choose_application = 2131558414;
			
			// aapt resource value: 0x7f0c000f
			public const int abc_capital_off = 2131558415;
			
			// aapt resource value: 0x7f0c0010
			public const int abc_capital_on = 2131558416;
			
			// aapt resource value: 0x7f0c0011
			public const int abc_menu_alt_shortcut_label = 2131558417;
			
			// aapt resource value: 0x7f0c0012
			public const int abc_menu_ctrl_shortcut_label = 2131558418;
			
			// aapt resource value: 0x7f0c0013
			public const int abc_menu_delete_shortcut_label = 2131558419;
			
			// aapt resource value: 0x7f0c0014
			public const int abc_menu_enter_shortcut_label = 2131558420;
			
			// aapt resource value: 0x7f0c0015
			public const int abc_menu_function_shortcut_label = 2131558421;
			
			// aapt resource value: 0x7f0c0016
			public const int abc_menu_meta_shortcut_label = 2131558422;
			
			// aapt resource value: 0x7f0c0017
			public const int abc_menu_shift_shortcut_label = 2131558423;
			
			// aapt resource value: 0x7f0c0018
			public const int abc_menu_space_shortcut_label = 2131558424;
			
			// aapt resource value: 0x7f0c0019
			public const int abc_menu_sym_shortcut_label = 2131558425;
			
			// aapt resource value: 0x7f0c001a
			public const int abc_prepend_shortcut_label = 2131558426;
			
			// aapt resource value: 0x7f0c001b
			public const int abc_search_hint = 2131558427;
			
			// aapt resource value: 0x7f0c001c
			public const int abc_searchview_description_clear = 2131558428;
			
			// aapt resource value: 0x7f0c001d
			public const int abc_searchview_description_query = 2131558429;
			
			// aapt resource value: 0x7f0c001e
			public const int abc_searchview_description_search = 2131558430;
			
			// aapt resource value: 0x7f0c001f
			public const int abc_searchview_description_submit = 2131558431;
			
			// aapt resource value: 0x7f0c0020
			public const int abc_searchview_description_voice = 2131558432;
			
			// aapt resource value: 0x7f0c0021
			public const int abc_shareactionprovider_share_with = 2131558433;
			
			// aapt resource value: 0x7f0c0022
			public const int abc_shareactionprovider_share_with_application = 2131558434;
			
			// aapt resource value: 0x7f0c0023
			public const int abc_toolbar_collapse_description = 2131558435;
			
			// aapt resource value: 0x7f0c0024
			public const int appbar_scrolling_view_behavior = 2131558436;
			
			// aapt resource value: 0x7f0c0000
			public const int ApplicationName = 2131558400;
			
			// aapt resource value: 0x7f0c0025
			public const int bottom_sheet_behavior = 2131558437;
			
			// aapt resource value: 0x7f0c0026
			public const int cancel_drop = 2131558438;
			
			// aapt resource value: 0x7f0c0027
			public const int character_counter_content_description = 2131558439;
			
			// aapt resource value: 0x7f0c0028
			public const int character_counter_pattern = 2131558440;
			
			// aapt resource value: 0x7f0c0029
			public const int drop_above = 2131558441;
			
			// aapt resource value: 0x7f0c002a
			public const int drop_below = 2131558442;
			
			// aapt resource value: 0x7f0c002b
			public const int fab_transformation_scrim_behavior = 2131558443;
			
			// aapt resource value: 0x7f0c002c
			public const int fab_transformation_sheet_behavior = 2131558444;
			
			// aapt resource value: 0x7f0c002d
			public const int hide_bottom_view_on_scroll_behavior = 2131558445;
			
			// aapt resource value: 0x7f0c002e
			public const int library_name = 2131558446;
			
			// aapt resource value: 0x7f0c002f
			public const int load_more_items = 2131558447;
			
			// aapt resource value: 0x7f0c0030
			public const int mr_button_content_description = 2131558448;
			
			// aapt resource value: 0x7f0c0031
			public const int mr_cast_button_connected = 2131558449;
			
			// aapt resource value: 0x7f0c0032
			public const int mr_cast_button_connecting = 2131558450;
			
			// aapt resource value: 0x7f0c0033
			public const int mr_cast_button_disconnected = 2131558451;
			
			// aapt resource value: 0x7f0c0034
			public const int mr_cast_dialog_title_view_placeholder = 2131558452;
			
			// aapt resource value: 0x7f0c0035
			public const int mr_chooser_searching = 2131558453;
			
			// aapt resource value: 0x7f0c0036
			public const int mr_chooser_title = 2131558454;
			
			// aapt resource value: 0x7f0c0037
			public const int mr_controller_album_art = 2131558455;
			
			// aapt resource value: 0x7f0c0038
			public const int mr_controller_casting_screen = 2131558456;
			
			// aapt resource value: 0x7f0c0039
			public const int mr_controller_close_description = 2131558457;
			
			// aapt resource value: 0x7f0c003a
			public const int mr_controller_collapse_group = 2131558458;
			
			// aapt resource value: 0x7f0c003b
			public const int mr_controller_disconnect = 2131558459;
			
			// aapt resource value: 0x7f0c003c
			public const int mr_controller_expand_group = 2131558460;
			
			// aapt resource value: 0x7f0c003d
			public const int mr_controller_no_info_available = 2131558461;
			
			// aapt resource value: 0x7f0c003e
			public const int mr_controller_no_media_selected = 2131558462;
			
			// aapt resource value: 0x7f0c003f
			public const int mr_controller_pause = 2131558463;
			
			// aapt resource value: 0x7f0c0040
			public const int mr_controller_play = 2131558464;
			
			// aapt resource value: 0x7f0c0041
			public const int mr_controller_stop = 2131558465;
			
			// aapt resource value: 0x7f0c0042
			public const int mr_controller_stop_casting = 2131558466;
			
			// aapt resource value: 0x7f0c0043
			public const int mr_controller_volume_slider = 2131558467;
			
			// aapt resource value: 0x7f0c0044
			public const int mr_dialog_groupable_header = 2131558468;
			
			// aapt resource value: 0x7f0c0045
			public const int mr_dialog_transferable_header = 2131558469;
			
			// aapt resource value: 0x7f0c0046
			public const int mr_system_route_name = 2131558470;
			
			// aapt resource value: 0x7f0c0047
			public const int mr_user_route_category_name = 2131558471;
			
			// aapt resource value: 0x7f0c0048
			public const int mtrl_chip_close_icon_content_description = 2131558472;
			
			// aapt resource value: 0x7f0c0049
			public const int overflow_tab_title = 2131558473;
			
			// aapt resource value: 0x7f0c004a
			public const int password_toggle_content_description = 2131558474;
			
			// aapt resource value: 0x7f0c004b
			public const int path_password_eye = 2131558475;
			
			// aapt resource value: 0x7f0c004c
			public const int path_password_eye_mask_strike_through = 2131558476;
			
			// aapt resource value: 0x7f0c004d
			public const int path_password_eye_mask_visible = 2131558477;
			
			// aapt resource value: 0x7f0c004e
			public const int path_password_strike_through = 2131558478;
			
			// aapt resource value: 0x7f0c004f
			public const int search_menu_title = 2131558479;
			
			// aapt resource value: 0x7f0c0001
			public const int SfPdfViewerCancel = 2131558401;
			
			// aapt resource value: 0x7f0c0002
			public const int SfPdfViewerCopy = 2131558402;
			
			// aapt resource value: 0x7f0c0003
			public const int SfPdfViewerHighlight = 2131558403;
			
			// aapt resource value: 0x7f0c0004
			public const int SfPdfViewerHyperlinkMessage = 2131558404;
			
			// aapt resource value: 0x7f0c0005
			public const int SfPdfViewerHyperlinkMessageTitle = 2131558405;
			
			// aapt resource value: 0x7f0c0006
			public const int SfPdfViewerHyperlinkOpen = 2131558406;
			
			// aapt resource value: 0x7f0c0007
			public const int SfPdfViewerStrikethrough = 2131558407;
			
			// aapt resource value: 0x7f0c0008
			public const int SfPdfViewerUnderline = 2131558408;
			
			// aapt resource value: 0x7f0c0050
			public const int sfpdfviewer_annotationsbackbutton = 2131558480;
			
			// aapt resource value: 0x7f0c0051
			public const int sfpdfviewer_annotationsbutton = 2131558481;
			
			// aapt resource value: 0x7f0c0052
			public const int sfpdfviewer_arrowbackbutton = 2131558482;
			
			// aapt resource value: 0x7f0c0053
			public const int sfpdfviewer_arrowbutton = 2131558483;
			
			// aapt resource value: 0x7f0c0054
			public const int sfpdfviewer_backbutton = 2131558484;
			
			// aapt resource value: 0x7f0c0055
			public const int sfpdfviewer_blackcolorbutton = 2131558485;
			
			// aapt resource value: 0x7f0c0056
			public const int sfpdfviewer_bookmarksbackbutton = 2131558486;
			
			// aapt resource value: 0x7f0c0057
			public const int sfpdfviewer_bookmarksbutton = 2131558487;
			
			// aapt resource value: 0x7f0c0058
			public const int sfpdfviewer_bookmarksclosebutton = 2131558488;
			
			// aapt resource value: 0x7f0c0059
			public const int sfpdfviewer_cancel = 2131558489;
			
			// aapt resource value: 0x7f0c005a
			public const int sfpdfviewer_cancelsearchbutton = 2131558490;
			
			// aapt resource value: 0x7f0c005b
			public const int sfpdfviewer_clearsearchbutton = 2131558491;
			
			// aapt resource value: 0x7f0c005c
			public const int sfpdfviewer_colorbutton = 2131558492;
			
			// aapt resource value: 0x7f0c005d
			public const int sfpdfviewer_continuouspagebutton = 2131558493;
			
			// aapt resource value: 0x7f0c005e
			public const int sfpdfviewer_cyancolorbutton = 2131558494;
			
			// aapt resource value: 0x7f0c005f
			public const int sfpdfviewer_deletebutton = 2131558495;
			
			// aapt resource value: 0x7f0c0060
			public const int sfpdfviewer_done = 2131558496;
			
			// aapt resource value: 0x7f0c0061
			public const int sfpdfviewer_ellipsebackbutton = 2131558497;
			
			// aapt resource value: 0x7f0c0062
			public const int sfpdfviewer_ellipsebutton = 2131558498;
			
			// aapt resource value: 0x7f0c0063
			public const int sfpdfviewer_fontsizebutton = 2131558499;
			
			// aapt resource value: 0x7f0c0064
			public const int sfpdfviewer_freetextbutton = 2131558500;
			
			// aapt resource value: 0x7f0c0065
			public const int sfpdfviewer_greencolorbutton = 2131558501;
			
			// aapt resource value: 0x7f0c0066
			public const int sfpdfviewer_highlightbutton = 2131558502;
			
			// aapt resource value: 0x7f0c0067
			public const int sfpdfviewer_highlighttextbackbutton = 2131558503;
			
			// aapt resource value: 0x7f0c0068
			public const int sfpdfviewer_hinttext = 2131558504;
			
			// aapt resource value: 0x7f0c0069
			public const int sfpdfviewer_inkbackbutton = 2131558505;
			
			// aapt resource value: 0x7f0c006a
			public const int sfpdfviewer_inkbutton = 2131558506;
			
			// aapt resource value: 0x7f0c006b
			public const int sfpdfviewer_linebackbutton = 2131558507;
			
			// aapt resource value: 0x7f0c006c
			public const int sfpdfviewer_linebutton = 2131558508;
			
			// aapt resource value: 0x7f0c006d
			public const int sfpdfviewer_magentacolorbutton = 2131558509;
			
			// aapt resource value: 0x7f0c006e
			public const int sfpdfviewer_moreoptionsbutton = 2131558510;
			
			// aapt resource value: 0x7f0c006f
			public const int sfpdfviewer_nextlevelbookmarksbutton = 2131558511;
			
			// aapt resource value: 0x7f0c0070
			public const int sfpdfviewer_opacitybutton = 2131558512;
			
			// aapt resource value: 0x7f0c0071
			public const int sfpdfviewer_pagedownbutton = 2131558513;
			
			// aapt resource value: 0x7f0c0072
			public const int sfpdfviewer_pageupbutton = 2131558514;
			
			// aapt resource value: 0x7f0c0073
			public const int sfpdfviewer_passworddialogpassworddialogedittexthint = 2131558515;
			
			// aapt resource value: 0x7f0c0074
			public const int sfpdfviewer_passworddialogviewcancelbutton = 2131558516;
			
			// aapt resource value: 0x7f0c0075
			public const int sfpdfviewer_passworddialogviewcontent = 2131558517;
			
			// aapt resource value: 0x7f0c0076
			public const int sfpdfviewer_passworddialogviewerrorcontent = 2131558518;
			
			// aapt resource value: 0x7f0c0077
			public const int sfpdfviewer_passworddialogviewokbutton = 2131558519;
			
			// aapt resource value: 0x7f0c0078
			public const int sfpdfviewer_passworddialogviewtitle = 2131558520;
			
			// aapt resource value: 0x7f0c0079
			public const int sfpdfviewer_polygonbutton = 2131558521;
			
			// aapt resource value: 0x7f0c007a
			public const int sfpdfviewer_previouslevelbookmarksbutton = 2131558522;
			
			// aapt resource value: 0x7f0c007b
			public const int sfpdfviewer_printbutton = 2131558523;
			
			// aapt resource value: 0x7f0c007c
			public const int sfpdfviewer_rectanglebackbutton = 2131558524;
			
			// aapt resource value: 0x7f0c007d
			public const int sfpdfviewer_rectanglebutton = 2131558525;
			
			// aapt resource value: 0x7f0c007e
			public const int sfpdfviewer_redcolorbutton = 2131558526;
			
			// aapt resource value: 0x7f0c007f
			public const int sfpdfviewer_redobutton = 2131558527;
			
			// aapt resource value: 0x7f0c0080
			public const int sfpdfviewer_redoinkbutton = 2131558528;
			
			// aapt resource value: 0x7f0c0081
			public const int sfpdfviewer_savebutton = 2131558529;
			
			// aapt resource value: 0x7f0c0082
			public const int sfpdfviewer_searchbackbutton = 2131558530;
			
			// aapt resource value: 0x7f0c0083
			public const int sfpdfviewer_searchbarplaceholdertext = 2131558531;
			
			// aapt resource value: 0x7f0c0084
			public const int sfpdfviewer_searchbutton = 2131558532;
			
			// aapt resource value: 0x7f0c0085
			public const int sfpdfviewer_searchnextbutton = 2131558533;
			
			// aapt resource value: 0x7f0c0086
			public const int sfpdfviewer_searchpreviousbutton = 2131558534;
			
			// aapt resource value: 0x7f0c0087
			public const int sfpdfviewer_shapesbackbutton = 2131558535;
			
			// aapt resource value: 0x7f0c0088
			public const int sfpdfviewer_shapesbutton = 2131558536;
			
			// aapt resource value: 0x7f0c0089
			public const int sfpdfviewer_signaturebutton = 2131558537;
			
			// aapt resource value: 0x7f0c008a
			public const int sfpdfviewer_signaturepad_cancel = 2131558538;
			
			// aapt resource value: 0x7f0c008b
			public const int sfpdfviewer_signaturepad_clear = 2131558539;
			
			// aapt resource value: 0x7f0c008c
			public const int sfpdfviewer_signaturepad_done = 2131558540;
			
			// aapt resource value: 0x7f0c008d
			public const int sfpdfviewer_singlepagebutton = 2131558541;
			
			// aapt resource value: 0x7f0c008e
			public const int sfpdfviewer_strikethroughbutton = 2131558542;
			
			// aapt resource value: 0x7f0c008f
			public const int sfpdfviewer_strikethroughtextbackbutton = 2131558543;
			
			// aapt resource value: 0x7f0c0090
			public const int sfpdfviewer_textbackbutton = 2131558544;
			
			// aapt resource value: 0x7f0c0091
			public const int sfpdfviewer_textmarkupsbackbutton = 2131558545;
			
			// aapt resource value: 0x7f0c0092
			public const int sfpdfviewer_textmarkupsbutton = 2131558546;
			
			// aapt resource value: 0x7f0c0093
			public const int sfpdfviewer_thicknessbutton = 2131558547;
			
			// aapt resource value: 0x7f0c0094
			public const int sfpdfviewer_thicknessfivebutton = 2131558548;
			
			// aapt resource value: 0x7f0c0095
			public const int sfpdfviewer_thicknessninebutton = 2131558549;
			
			// aapt resource value: 0x7f0c0096
			public const int sfpdfviewer_thicknessonebutton = 2131558550;
			
			// aapt resource value: 0x7f0c0097
			public const int sfpdfviewer_thicknesssevenbutton = 2131558551;
			
			// aapt resource value: 0x7f0c0098
			public const int sfpdfviewer_thicknesthreebutton = 2131558552;
			
			// aapt resource value: 0x7f0c0099
			public const int sfpdfviewer_underlinebutton = 2131558553;
			
			// aapt resource value: 0x7f0c009a
			public const int sfpdfviewer_underlinetextbackbutton = 2131558554;
			
			// aapt resource value: 0x7f0c009b
			public const int sfpdfviewer_undobutton = 2131558555;
			
			// aapt resource value: 0x7f0c009c
			public const int sfpdfviewer_undoinkbutton = 2131558556;
			
			// aapt resource value: 0x7f0c009d
			public const int sfpdfviewer_viewmodebutton = 2131558557;
			
			// aapt resource value: 0x7f0c009e
			public const int sfpdfviewer_yellowcolorbutton = 2131558558;
			
			// aapt resource value: 0x7f0c009f
			public const int status_bar_notification_info_overflow = 2131558559;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
