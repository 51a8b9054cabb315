/*
 * Represents a named, serializable list of MacroAction steps that run in array order against a
 * given Machine. Before each action runs, run points it back at this macro. The copy constructor
 * likewise copies each action and attaches the copy to the new macro rather than the source.
 */
using System;
using System.Xml.Serialization;

namespace ncPODNamespace {
  [Serializable]
  class Macro : SaveableItem {
    internal void run(Machine machine) {
      foreach (MacroAction action in actions) {
        action.setMacro(this);
        action.run(machine);
      }
    }

    public Macro() {
      name = "Enter Macro Name";
      actions = new MacroAction[0];
    }

    internal Macro(Macro another): base() {
      name = another.name;
      actions = new MacroAction[another.actions.Length];
      for (int ix = 0; ix < actions.Length; ix++) {
        actions[ix] = new MacroAction(another.actions[ix]);
        actions[ix].macro = this;
      }
    }

    internal override SaveableItem copySaveableItem() {
      return new Macro(this);
    }

    private MacroAction[] actions;

    public MacroAction[] Actions { 
      get {
        return actions;
      }
      set {
        actions = value;
      }
    }
  }
}
