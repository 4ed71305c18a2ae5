// Stand-in for Eto.Forms (Rhino's UI toolkit, not served by any registry here): Eto's application object
// over Mono's Windows Forms.
namespace Eto.Forms
{
    public class Application
    {
        public static Application Instance { get; } = new Application();
    }
}
