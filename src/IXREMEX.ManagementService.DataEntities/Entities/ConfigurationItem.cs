/*
 * Each configuration item holds one typed value (text, integer, float or date) in its subclass,
 * alongside the shared name, modification date and owning configuration. IsValueSame compares only
 * the typed value and ignores Id, Name and ModifiedDate. Items of different subclasses are never
 * the same, so an integer 3 differs from a float 3.0.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public abstract class ConfigurationItem
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual DateTime ModifiedDate { get; set; }
        public virtual Configuration Configuration { get; set; }

        /// <summary>
        /// Each override first checks that the other item is of its own subclass, and only then
        /// compares values.
        /// </summary>
        public abstract bool IsValueSame(ConfigurationItem other);
    }

    public class TextConfigurationItem : ConfigurationItem
    {
        public virtual string TextValue { get; set; }

        public override bool IsValueSame(ConfigurationItem other)
        {
            // String == compares ordinally and is case sensitive, so "On" differs from "on", and
            // two null TextValues count as the same.
            return other is TextConfigurationItem && ((TextConfigurationItem)other).TextValue == TextValue;
        }
    }

    public class IntegerConfigurationItem : ConfigurationItem
    {
        public virtual int IntValue { get; set; }

        public override bool IsValueSame(ConfigurationItem other)
        {
            return other is IntegerConfigurationItem && ((IntegerConfigurationItem)other).IntValue == IntValue;
        }
    }

    public class FloatConfigurationItem : ConfigurationItem
    {
        public virtual double FloatValue { get; set; }

        public override bool IsValueSame(ConfigurationItem other)
        {
            // The floats are compared exactly, so 0.1 + 0.2 differs from 0.3, and a NaN value
            // never equals anything, not even itself.
            return other is FloatConfigurationItem && ((FloatConfigurationItem)other).FloatValue == FloatValue;
        }
    }

    public class DateConfigurationItem : ConfigurationItem
    {
        public virtual DateTime DateValue { get; set; }

        public override bool IsValueSame(ConfigurationItem other)
        {
            // DateTime == compares ticks only, so a UTC and a local value with equal ticks count
            // as the same.
            return other is DateConfigurationItem && ((DateConfigurationItem)other).DateValue == DateValue;
        }
    }
}
