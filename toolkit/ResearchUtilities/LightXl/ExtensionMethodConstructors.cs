/*
 * Extension methods that wrap XlInterface objects in their Light counterparts by passing each one
 * to the matching Light constructor, plus a dispatcher for objects of unknown type.
 */
using System;
using XlInterface;

namespace ResearchUtilities.LightXl
{
    public static class ExtensionMethodConstructors
    {
        public static LightRange GetLightRange(this IRange range)
        {
            return new LightRange(range);
        }

        public static LightWorksheet GetLightWorksheet(this IWorksheet worksheet)
        {
            return new LightWorksheet(worksheet);
        }

        public static LightWorkbook GetLightWorkbook(this IWorkbook workbook)
        {
            return new LightWorkbook(workbook);
        }

        public static LightName GetLightName(this IName name)
        {
            return new LightName(name);
        }

        /// <summary>
        /// Type tests run in the order IRange, IWorksheet, IWorkbook, IName, so an object
        /// implementing several interfaces gets the first match. A null or any other type throws
        /// ArgumentException, and callers must cast the object result.
        /// </summary>
        public static object ConstructLightXlObject(this object xlInterfaceObject)
        {
            return xlInterfaceObject is IRange ? GetLightRange((IRange)xlInterfaceObject) :
                   xlInterfaceObject is IWorksheet ? GetLightWorksheet((IWorksheet)xlInterfaceObject) :
                   xlInterfaceObject is IWorkbook ? GetLightWorkbook((IWorkbook)xlInterfaceObject) :
                   xlInterfaceObject is IName ? GetLightName((IName)xlInterfaceObject) :
                   throw new ArgumentException("xlInterfaceObject is not a valid XlInterface with an available Light conversion.");
        }
    }
}
