/*
 * A base for templates that adds an IsMultiResource flag, stored as "1" or "0", and an empty
 * ClearResources hook that subclasses override to drop their loaded resources.
 */
using System;



namespace WelsaBex
{

    public class TemplateBase:VeldeTorSerializeBaseV2
    {
        [System.NonSerialized]
        public bool IsMultiResource=false;

        public override void ReadFields()
        {
            base.ReadFields();
            this.IsMultiResource = GetSerializeVariable("IsMultiResource") == "1" ? true : false;
        }

        public override void SaveFields()
        {
            base.SaveFields();
            AddSerializeVariable("IsMultiResource", IsMultiResource ? "1" : "0");
        }

        public virtual void ClearResources()
        { 
        }

    }
}
