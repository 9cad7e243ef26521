// Stand-in for TextMeshPro: only the types that the theme's ThemeHost names.
namespace TMPro;

public class TextMeshProUGUI { }

public class TMP_InputField { }

public enum TextAlignmentOptions { }
