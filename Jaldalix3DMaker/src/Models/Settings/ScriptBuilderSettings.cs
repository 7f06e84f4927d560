/*
 * Serializable set of options tied to a ScriptType. It covers control inversion, speed and
 * braking, rotation direction, click-free and partial turning, auto-start delay, loading on click,
 * and the speed and duration of an opening phase.
 */
using System;
using Jaldalix._3DMaker.Models.Exporting;

namespace Jaldalix._3DMaker.Models.Settings
{
    [Serializable]
    public class ScriptBuilderSettings
    {
        public ScriptType SelectedScriptType { get; set; }

        public bool InvertControl { get; set; }

        public decimal Speed { get; set; }

        public decimal Brake { get; set; }

        public string Hint { get; set; }

        public bool ClockwiseRotation { get; set; }

        public bool ClickFreeEnabled { get; set; }

        public bool PartTurn { get; set; }
 
        public bool AutoStartEnabled { get; set;}

        public decimal Delay { get; set; }

        public bool LoadingOnClick { get; set; }

        public bool OpeningEnabled { get; set; }

        public decimal OpeningSpeed { get; set; }

        public decimal OpeningDuration { get; set; }
    }
}
