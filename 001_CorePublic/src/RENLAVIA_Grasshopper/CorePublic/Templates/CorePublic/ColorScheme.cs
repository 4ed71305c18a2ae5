namespace RENLAVIA.CorePublic
{
    public enum ColorScheme
    {
        standard,
        renlaVia

    }
}
