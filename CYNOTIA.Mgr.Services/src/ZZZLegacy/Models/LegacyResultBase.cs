namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public abstract class LegacyResultBase
{
    /// <summary>
    ///     Gets a value indicating whether the operation could be completed successfully.
    /// </summary>
    /// <value>
    ///     <c>true</c> if there is no error and the operation could be completed successfully; otherwise <c>false</c>.
    /// </value>
    public bool Succeeded => !Errors.Any();

    /// <summary>
    ///     Gets the errors that have stoped the operation to complete successfully.
    /// </summary>
    /// <value>
    ///     <see cref="LegacyOperationError" /> collection.
    /// </value>
    public List<LegacyOperationError> Errors { get; }

    protected LegacyResultBase()
    {
        // The list is created once and has no setter, so errors can only be added to this
        // instance, never replaced.
        Errors = new List<LegacyOperationError>();
    }
}

[Obsolete]
public abstract class LegacyResultBase<TResult> : LegacyResultBase
    where TResult : LegacyResultBase<TResult>
{
    /// <summary>
    ///     Adds an error descirbing why an operation failed.
    /// </summary>
    /// <param name="error">The <see cref="LegacyOperationError" />.</param>
    /// <returns></returns>
    public TResult WithError(LegacyOperationError error)
    {
        Errors.Add(error);

        // The cast holds because TResult is constrained to the derived type itself, which lets
        // calls be chained fluently.
        return (TResult)this;
    }

    /// <summary>
    ///     Adds an error descirbing why an operation failed.
    /// </summary>
    /// <typeparam name="TError">The type of the error.</typeparam>
    /// <returns></returns>
    public TResult WithError<TError>()
        where TError : LegacyOperationError, new()
    {
        return WithError(new TError());
    }

    /// <summary>
    ///     Convert the result to another <see cref="LegacyOperationResult{TValue}" /> with another type and without the value.
    /// </summary>
    /// <typeparam name="TNewValue">The new type of value.</typeparam>
    /// <returns></returns>
    public LegacyOperationResult<TNewValue> ToResult<TNewValue>()
    {
        // Only errors are carried over; any value is dropped and the new result holds the default
        // for TNewValue.
        return LegacyResultHelper.Merge<LegacyOperationResult<TNewValue>>(this);
    }

    /// <summary>
    ///     Returns a <see cref="System.String" /> that represents the current object.
    /// </summary>
    /// <returns>
    ///     A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        if (Succeeded)
        {
            return "Successfully completed operation";
        }

        return LegacyReasonFormat.ErrorReasonsToString(Errors);
    }
}

[Obsolete]
public abstract class LegacyValueResultBase<TResult, TValue> : LegacyResultBase<TResult>
    where TResult : LegacyValueResultBase<TResult, TValue>
{
    /// <summary>
    /// Value is never set by the constructor, so it stays default until WithValue or the setter
    /// assigns it, even on failure.
    /// </summary>
    private TValue ValueOrDefault { get; set; }

    /// <summary>
    ///     Gets the optional value associated with the result.
    /// </summary>
    /// <value>
    ///     The optional value associated with the result.
    /// </value>
    public TValue Value
    {
        get => ValueOrDefault;
        set => ValueOrDefault = value;
    }

    /// <summary>
    ///     Adds the specified value to the result.
    /// </summary>
    /// <param name="value">The value to add.</param>
    /// <returns>
    ///     A <see cref="LegacyValueResultBase" />.
    /// </returns>
    public TResult WithValue(TValue value)
    {
        ValueOrDefault = value;

        return (TResult)this;
    }

    /// <summary>
    ///     Convert the result to another <see cref="LegacyOperationResult" />.
    /// </summary>
    /// <returns></returns>
    public LegacyOperationResult ToResult()
    {
        // The value is discarded; only the errors are copied into the new untyped result.
        return LegacyResultHelper.Merge<LegacyOperationResult>(this);
    }
}

[Obsolete]
internal static class LegacyResultHelper
{
    /// <summary>
    /// Errors are appended in argument order and duplicates are kept; with no arguments the result
    /// is empty and succeeded.
    /// </summary>
    public static TResult Merge<TResult>(params LegacyResultBase[] results)
        where TResult : LegacyResultBase<TResult>, new()
    {
        var result = new TResult();

        foreach (var childResult in results)
        {
            foreach (var error in childResult.Errors) result.WithError(error);
        }

        return result;
    }
}
