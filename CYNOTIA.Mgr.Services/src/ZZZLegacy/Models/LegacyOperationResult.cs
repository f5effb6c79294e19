/*
 * Models the outcome of an operation as errors added through WithError, optionally with a typed
 * value in the generic form. The non-generic class offers static Success and Fail factories, and
 * the two result classes convert into each other implicitly through ToResult.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   [Obsolete]
    public class LegacyOperationError
   {
      //
      // Summary:
      //     Gets or sets the text description.
      public string? Description { get; set; }

      //
      // Summary:
      //     Gets or sets the error code.
      public string? Code { get; set; }

      public LegacyOperationError()
      {
      }

      public LegacyOperationError(string? description)
      {
         Description = description;
      }

      /// <summary>
      /// Description comes before code, so new LegacyOperationError("Not found", "E1") stores E1 as
      /// the code.
      /// </summary>
      public LegacyOperationError(string? description, string? code)
      {
         Code = code;
         Description = description;
      }

      //
      // Summary:
      //     Creates a textual representation of the error.
      //
      // Returns:
      //     The error's textual representation.
      public override string ToString()
      {
         // Returns only the description and leaves out the code.
         return Description;
      }
   }

   [Obsolete]
   public class LegacyOperationResult : LegacyResultBase<LegacyOperationResult>
    {
        public static LegacyOperationResult Success()
        {
            return new LegacyOperationResult();
        }

        public static LegacyOperationResult Fail(LegacyOperationError error)
        {
            return new LegacyOperationResult().WithError(error);
        }

        /// <summary>
        /// Adds each error to one result through WithError; an empty sequence gives the same result
        /// as Success().
        /// </summary>
        public static LegacyOperationResult Fail(IEnumerable<LegacyOperationError>? errors)
        {
            var r = new LegacyOperationResult();
            foreach(var e in errors)
            {
                r.WithError(e);
            }
            return r;
        }
        
        /// <summary>
        /// Returns the generic form holding both the value and one error built from the message, so
        /// a failure can still carry a value.
        /// </summary>
        public static LegacyOperationResult<T> Fail<T>(string error, T value)
        {
        
            return new LegacyOperationResult<T>(value){Errors = { new LegacyOperationError(error) }, Value = value};
        }
         /// <summary>
        /// Creates a LegacyOperationResult object representing a failed operation.
        /// </summary>
        /// <param name="errorMessage">The error message that explains the result of the validation.</param>
        /// <returns>A <see cref="LegacyOperationResult"/> that represents the failed operation.</returns>
        public static LegacyOperationResult Fail(string errorMessage)
        {
            return new LegacyOperationResult().WithError(new LegacyOperationError(errorMessage));
        }
         
        /// <summary>
        /// Builds an empty generic result and attaches the value through WithValue.
        /// </summary>
        public static LegacyOperationResult<TValue> Success<TValue>(TValue value)
        {
            return new LegacyOperationResult<TValue>().WithValue(value);
        }
    }
   
   [Obsolete]
   public class LegacyOperationResult<TValue> : LegacyValueResultBase<LegacyOperationResult<TValue>, TValue>
    {
        
        public LegacyOperationResult()
        {
        }

        public LegacyOperationResult(TValue? value)
        {
            Value = value;
        }

        /// <summary>
        /// These conversions let a plain result stand where LegacyOperationResult&lt;TValue&gt; is
        /// expected, and the reverse, by calling ToResult.
        /// </summary>
        public static implicit operator LegacyOperationResult<TValue>(LegacyOperationResult result)
        {
            return result.ToResult<TValue>();
        }

        public static implicit operator LegacyOperationResult(LegacyOperationResult<TValue> result)
        {
            return result.ToResult();
        }
    }
}
