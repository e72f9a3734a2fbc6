/*
 * Treats two Revit categories as equal when their element ids match, and hashes by the id's
 * integer value to stay consistent.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Calrerel.ConduitStudio.Revit
{
    internal class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            // Either side being null, including both being null, counts as not equal.
            if (x == null || y == null)
            {
                return false;
            }

            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(Category obj)
        {
            return obj.Id.IntegerValue;
        }
    }
}
