/*
 * Carries a warning level string. The [Description] tags on ResultClassContract members resolve to
 * this attribute because it is in the same namespace.
 */
using System;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
  public class DescriptionAttribute : Attribute
  
    {
      public string WarningLevel { get; }

      public DescriptionAttribute(string warningLevel)
      {
        this.WarningLevel = warningLevel;
      }
    }
}
