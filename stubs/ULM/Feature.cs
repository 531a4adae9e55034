// Stand-in for ULM.Feature: a licensed feature of a product, by name and version.
namespace ULM
{
    public class Feature
    {
        internal Feature(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }
        public string Version { get; }

        public override string ToString() => "Version: " + Version + "\nStatus: not licensed";
    }
}
