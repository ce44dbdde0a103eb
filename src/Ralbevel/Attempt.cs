using System;

// Acts as a sort of `Either<Exception, T>`.
// Very useful for making your code safe, and for passing around errors.
// If you never disable exceptions on a type, then you know given that an `Attempt<T>` is not null,
// that it has data.
namespace Ralbevel
{
	public class Attempt<T>
	{
	    private T value;
	    private Exception exception;

	    [VisibleToAttribute(typeof(Attempt))]
	    internal Attempt(T value, Exception exception)
        {
	        this.value = value;
	        this.exception = exception;
	    }

	    public bool isSuccessful
        {
	        get { return exception == null; }
	    }

	    public bool isFailed
        {
	        get { return exception != null; }
	    }

	    public T Get()
        {
	        if (exception == null)
            {
	            return value;
	        }
	        throw exception;
	    }

	    public Exception GetException()
        {
	        return exception;
	    }
		
		public override string ToString()
        {
			if (isSuccessful)
            {
				return "Attempt<" + typeof(T).Name + ">(" + value + ")";
			}
			else {
				return "Attempt<" + typeof(T).Name + ">(exception=" + exception.GetType().Name + ")";
			}
		}
	}
	
	public static class Attempt
	{
		public static Attempt<T> Successful<T>(T value)
		{
			return new Attempt<T>(value, null);
		}
		
		public static Attempt<T> Failed<T>(Exception ex)
		{
			if (ex == null)
            {
				throw new NullReferenceException("Exception may not be null");
			}

			return new Attempt<T>(default(T), ex);
		}
		
		public static Attempt<T> Of<T>(Func<T> f)
		{
			try
			{
				return Successful(f());
			}
			catch (Exception ex)
			{
				return Attempt.Failed<T>(ex);
			}
		}
	}
}
