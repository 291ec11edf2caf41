// Stand-in for UnityEngine.ConfigurableJoint: the game only finds these components; there is no physics simulation.
namespace UnityEngine
{
    public class ConfigurableJoint : Component { }
}
