namespace App.Diagnostics
{
    using System.Collections.Generic;
    using App.Engine.Codec;
    using App.Engine.Models;

    /// <summary>
    /// What one placed module brings into the slave: its process variables, its init commands and
    /// its object dictionary, plus how many placements share it.
    /// </summary>
    internal class PlacementData
    {
        public PlacementData()
        {
            this.PrimaryVariables = new List<ProcessVariable>();
            this.SecondaryVariables = new List<ProcessVariable>();
            this.Commands = new List<CoeCommand>();
        }

        public List<ProcessVariable> PrimaryVariables { get; set; }

        public List<ProcessVariable> SecondaryVariables { get; set; }

        public List<CoeCommand> Commands { get; set; }

        public CoeDeviceInfo Device { get; set; }

        public PlacementIndex Index { get; set; }

        public int ReferenceCount { get; set; }
    }

    /// <summary>
    /// The object indexes a placement's data uses: its process variables and its commands.
    /// </summary>
    internal class PlacementIndex
    {
        private PlacementIndex()
        {
            this.VariableIndexes = new HashSet<uint>();
            this.CommandIndexes = new HashSet<uint>();
        }

        public HashSet<uint> VariableIndexes { get; private set; }

        public HashSet<uint> CommandIndexes { get; private set; }

        public static PlacementIndex Build(PlacementData data)
        {
            PlacementIndex index = new PlacementIndex();
            foreach (ProcessVariable variable in data.PrimaryVariables)
            {
                index.VariableIndexes.Add(variable.Sequence);
            }

            foreach (ProcessVariable variable in data.SecondaryVariables)
            {
                index.VariableIndexes.Add(variable.Sequence);
            }

            foreach (CoeCommand command in data.Commands)
            {
                index.CommandIndexes.Add(command.GetLengthLimit());
            }

            return index;
        }
    }
}
