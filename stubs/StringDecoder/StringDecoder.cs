/// <summary>
/// Stand-in for the hidden-string decoder that the licence-code and command-line classes call.
/// It decodes nothing: the strings it hides stay hidden, so every call throws and names the
/// number it was given.
/// </summary>
internal static class StringDecoder
{
    public static string DecodeString(int number)
    {
        throw new System.NotSupportedException("Hidden string " + number + " is not decoded here.");
    }
}
