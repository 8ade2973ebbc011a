using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace DorbeVex.Common
{
    /// <summary>
    /// Utility class for detecting if code is running in a visual studio design session or not.
    /// </summary>
    public sealed class DesignerDetector
    {
        /// <summary>
        /// Initializes a new instance of the DesignerDetector class.
        /// </summary>
        public DesignerDetector()
        {
        }
      
        /// <summary>
        /// The IDesignerHost type.
        /// </summary>
        static readonly Type designerHostType = typeof(IDesignerHost);

        /// <summary>
        /// Method to determine whether a component is in design mode or not?
        /// </summary>
        /// <param name="component">IComponent instance</param>
        /// <returns>true if in design mode otherwise false.</returns>
        public static bool IsComponentInDesignMode(IComponent component)
        {
            // A sited component reports its design mode directly. Without a site, which is typical
            // in a constructor, the call stack is inspected instead.
            if (component.Site != null)
            {
                return component.Site.DesignMode;
            }

            StackTrace stackTrace = new StackTrace();
            int lastFrame = stackTrace.FrameCount - 1;

            // The first frames belong to this method and its immediate callers and are skipped.
            // The outermost frame is also skipped, since the loop stops before lastFrame.
            for (int index = 4; index < lastFrame; index++)
            {
                // A frame with no declaring type, such as a dynamic method, gives null, and
                // IsAssignableFrom then returns false for it.
                Type stackType = stackTrace.GetFrame(index).GetMethod().DeclaringType;

                if (designerHostType.IsAssignableFrom(stackType))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
