/*
 * Gives a plugin access to the custom properties of one configuration item. The IsCustomPropertyOf
 * methods tell whether that item is a device, a slave, an MDP slot or a variable. Getters expose
 * the slave, slot and variable names, and the variable's custom name and comment can be changed.
 * Custom properties are plain string key/value pairs that can be listed, tested, read and written.
 * OnPropertyChanged raises a change notification by property name.
 */
using System;

namespace EcViewPlugin
{   
    public interface IEcViewEditCustomProperties
    {
        // -----------------------------------------------------------------------------------
        // Type
        // -----------------------------------------------------------------------------------
        bool IsCustomPropertyOfDevice();
        bool IsCustomPropertyOfSlave();
        bool IsCustomPropertyOfMdpSlot();
        bool IsCustomPropertyOfVariable();

        bool IsAlignmentEntry();

        string GetSlaveName();
        string GetSlotName();
        string GetVariablePath();
        string GetVariableName();
        string GetVariableCustomName();
        string GetVariableDefaultName();
        /// <summary>
        /// skipUpdateDependencies defaults to false, so a plain call leaves dependency updating in
        /// the implementer's hands unless the caller opts out.
        /// </summary>
        void SetVariableCustomName(string variableName, bool skipUpdateDependencies = false);
        string GetVariableComment();
        void SetVariableComment(string variableComment);

        // -----------------------------------------------------------------------------------
        // Properties
        // -----------------------------------------------------------------------------------
        bool ContainsCustomPropertyKey(string id);
        /// <summary>
        /// Returns the keys currently present, which can then be read one by one with
        /// GetCustomProperty.
        /// </summary>
        string[] GetCustomPropertiesKeys();

        string GetCustomProperty(string key);
        void SetCustomProperty(string key, string val);

        // -----------------------------------------------------------------------------------
        // Notification
        // -----------------------------------------------------------------------------------
        void OnPropertyChanged(string propertyName);
    }
}
