/*
 * Private enum nested in RecordsManagerClient, since it has no access modifier; Ignore is the
 * first member and therefore the zero default value.
 */
using System;
using System.Linq.Expressions;
using PriraTor.Connectors.HPRecordsManager.Library.Extensions;
using PriraTor.Connectors.HPRecordsManager.Library.Models;
using Interop.TRIMSDK;
using PriraTor.Connectors.Sdk.Common;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
	{
        enum FinaliseOptions
        {
            Ignore,
            DontFinalise,
            Finalise
        }
    }
}
