// Stand-in for Panda BT (behaviour-tree plug-in): the state of a tree or a node.
namespace Panda
{
    public enum Status
    {
        Ready,
        Running,
        Succeeded,
        Failed
    }
}
