// Stand-in for the third-party UnityMainThreadDispatcher script (a scene component); the project only creates it.
public class UnityMainThreadDispatcher : UnityEngine.MonoBehaviour
{
}
