// Stand-in for RAGE Plugin Hook's Rage.Model: a model by name, valid when named, loaded once asked to load.
namespace Rage
{
    public class Model
    {
        private bool _isLoaded;

        public Model(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        public void Load()
        {
            _isLoaded = IsValid;
        }

        public void LoadAndWait()
        {
            Load();
        }

        public void Dismiss()
        {
            _isLoaded = false;
        }

        public static implicit operator Model(string name)
        {
            return new Model(name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
