// Stand-in for Unity's UI module: only the type that the theme's ThemeHost names.
namespace UnityEngine.UI;

public class Image { }
