/*
 * Observable list of string key/value pairs, adding nothing to its base.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SolveVex.Models.Shared
{
    public class KeyCodesSelection : ObservableCollection<KeyValuePair<string, string>>
    {

    }
}
