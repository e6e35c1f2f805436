/// <summary>
/// Indexes into UITutorialController.MenuTutorials for menus that are not main-menu tabs. Indexes
/// 0 to 5 belong to the main-menu tabs (UIProxy passes the tab index) and 7 to the dungeon token
/// and daily reward screens.
/// </summary>
public static class MenuTutorial
{
	public const int Settings = 6;
	public const int Shop = 8;
}
