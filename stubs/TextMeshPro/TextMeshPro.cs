// Stand-in for TMPro.TextMeshPro (TextMeshPro): text placed in the world.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
