namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A component holding the logic of the view on the same game object.
    /// </summary>
    public class ViewController : MonoBehaviourWithLog
    {
    }
}
