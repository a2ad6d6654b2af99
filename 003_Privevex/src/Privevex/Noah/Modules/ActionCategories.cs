using System.Collections.Generic;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The categories of actions, one data type each.
    /// </summary>
    public sealed class ActionCategories : NoahObjectCollection<DataType>
    {
        internal ActionCategories(IEnumerable<DataType> dataTypes)
        {
            foreach (DataType dataType in dataTypes)
            {
                this.Add(dataType.Copy());
            }
        }
    }
}
