/*
 * Names resource ids as compile-time constants: the Tabbar and Toolbar layouts, the MyTheme style,
 * and one int array per styleable in Resource.Styleable. Because they are const, code that uses
 * them takes the number itself when built, so a changed id needs these values and the code that
 * uses them rebuilt together. Every nested class is partial, so these members join any other part
 * of the same types.
 */
namespace TorleRa.Droid {
	
	// The resource ids MainActivity names (Resources/layout/Tabbar.xml, Toolbar.xml, values/styles.xml)
	// and the Styleable fields the generated static constructor assigns.
	public partial class Resource {

		public partial class Layout {
			// aapt resource value: 0x7F0B0001
			public const int Tabbar = 2131427329;
			
			// aapt resource value: 0x7F0B0002
			public const int Toolbar = 2131427330;
		}

		public partial class Style {
			// aapt resource value: 0x7F120001
			public const int MyTheme = 2131886081;
		}

		public partial class Styleable {
			/// <summary>
			/// These are declared without values, so each array stays null until something assigns
			/// it; code that reads one of them before then gets null.
			/// </summary>
			public static int[]
				ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode, ActivityChooserView,
				AlertDialog, AnimatedStateListDrawableCompat, AnimatedStateListDrawableItem,
				AnimatedStateListDrawableTransition, AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout,
				AppCompatImageView, AppCompatSeekBar, AppCompatTextHelper, AppCompatTextView, AppCompatTheme,
				BottomAppBar, BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout, CardView, Chip,
				ChipGroup, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem,
				CompoundButton, CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme, DrawerArrowToggle,
				FloatingActionButton, FloatingActionButton_Behavior_Layout, FlowLayout, FontFamily, FontFamilyFont,
				ForegroundLinearLayout, GradientColor, GradientColorItem, LinearLayoutCompat,
				LinearLayoutCompat_Layout, ListPopupWindow, MaterialButton, MaterialCardView,
				MaterialComponentsTheme, MediaRouteButton, MenuGroup, MenuItem, MenuView, NavigationView,
				PopupWindow, PopupWindowBackgroundState, RecycleListView, RecyclerView, ScrimInsetsFrameLayout,
				ScrollingViewBehavior_Layout, SearchView, Snackbar, SnackbarLayout, Spinner, StateListDrawable,
				StateListDrawableItem, SwitchCompat, TabItem, TabLayout, TextAppearance, TextInputLayout,
				ThemeEnforcement, Toolbar, View, ViewBackgroundHelper, ViewStubCompat;
		}
	}
}
