// Stand-in for TextMesh Pro (TMPro), for the game's code only: the game names the namespace in a `using` and uses none
// of its types; a namespace needs a type to exist outside this assembly.
namespace TMPro { internal class TMP_Text { } }
