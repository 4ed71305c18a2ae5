/*
 * Named colour schemes that component constructors accept; standard is the default in
 * LINK_PassthroughComponent.
 */
namespace RENLAVIA.CorePublic
{
    public enum ColorScheme
    {
        standard,
        renlaVia,
        DataInput, Dashboards, Dashboard, GrasshopperComponent, Complementary, User, Gold, Secondary, Experimental1

    }
}
