// Stand-in for the COM script engine MSScriptControl (Microsoft Script Control), which cannot be
// had here. ScriptControlClass hands the JScript it is given to the Jint interpreter.
using Jint;

namespace MSScriptControl
{
    public interface IScriptControl
    {
        bool AllowUI { get; set; }
        string Language { get; set; }
        void AddObject(string name, object obj, bool addMembers);
        void AddCode(string code);
        object Run(string procedureName, ref object[] parameters);
    }

    public class ScriptControlClass : IScriptControl
    {
        private Engine engine = new Engine();

        public bool AllowUI { get; set; }

        public string Language { get; set; }

        public void AddObject(string name, object obj, bool addMembers)
        {
            engine.SetValue(name, obj);
        }

        public void AddCode(string code)
        {
            engine.Execute(code);
        }

        public object Run(string procedureName, ref object[] parameters)
        {
            return engine.Invoke(procedureName, parameters).ToObject();
        }
    }
}
