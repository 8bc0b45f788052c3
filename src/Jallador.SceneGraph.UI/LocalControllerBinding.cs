namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Makes a controller state of the render task's control ("DefaultMouse": a mouse,
    /// "DefaultKeyboard": a keyboard) and puts it into the environment map under <see cref="Target"/>.
    /// </summary>
    public class LocalControllerBinding : Instance
    {
        public const string Identifier = "LocalControllerBinding";

        public LocalControllerBinding() : base(Identifier) { }

        public string Target
        {
            get { return Get<string>("Target"); }
            set { this["Target"] = value; }
        }
    }
}
