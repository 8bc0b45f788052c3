namespace Jallador.SceneGraph
{
    // you can use the ILeafAction interface for custom actions on the scene graph without compromising the structure completely.
    
    public delegate IRule RuleCreator(IInstance instance, InstanceKey key, AbstractTraversal traversal, object[]args);

    /// <summary>Interface for leaf actions.</summary>
    public interface ILeafAction { void Perform(AbstractTraversal traversal); }
}
