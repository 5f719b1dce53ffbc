using System;
using System.Collections;
using System.IO;

namespace EcResources.Logger
{
  /// <summary>
  /// Thrown by Assert when ThrowException is set.
  /// </summary>
  [Serializable]
  public class InternalErrorException : ArgumentException
  {
    public InternalErrorException(string message) : base(message)
    { }
  }

  /// <summary>
  /// A simple assertion class with JetBrain attributes.
  /// </summary>
  public class InternalError
  {
    /// <summary>
    /// Marks a method as an assertion method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionMethodAttribute : Attribute
    { }

    /// <summary>
    /// Marks which parameter value makes an assertion method pass.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionConditionAttribute : Attribute
    {
      /// <summary>
      /// The type of the assertion condition.
      /// </summary>
      private AssertionConditionType _conditionType;


      public AssertionConditionAttribute(AssertionConditionType conditionType)
      {
        ConditionType = conditionType;
      }
     
      public AssertionConditionType ConditionType
      {
        get { return _conditionType; }
        private set { _conditionType = value; }
      }
    }

    public enum AssertionConditionType
    {
      IS_TRUE, //     The annotated parameter should be evaluated to true.
      IS_FALSE, //     The annotated parameter should be evaluated to false.
      IS_NULL, //     The annotated parameter should be evaluated to null value.
      IS_NOT_NULL, //     The annotated parameter should be evaluated to not null value.
    }

    /// <summary>
    /// Indicates whether the system should throw an Exception during an assertion or not. <br>
    /// The default setting is <strong>true</strong>.<br>
    /// This parameter is global in scope and effects all instances of the assertion class.<br>
    /// This setting will not be changed during the runtime by the ProtocolStack.
    /// This setting can only be changed by the developer.
    /// </summary>
    public static bool ThrowException { get; set; }


    /// <summary>
    /// The number of exceptions the assertion throws.
    /// </summary>
    public static uint ExceptionCount { get; set; }


    /// <summary>
    /// Enables (true) or disables (false) the system assertion statements.
    /// The default setting is <strong>true</strong>.
    /// This parameter is global in scope and effects all instances of
    /// the debug class. This setting will not be changed during the
    /// runtime by the ProtocolStack. This setting can only be changed
    /// by the developer.
    /// </summary>
    public static bool SystemAssert { get; set; }


    /// <summary>
    /// This flag was set by the PEX test framework and instructs the internal error class
    /// to provide 'good' behavior considering the specialities of this test framework.
    /// </summary>
    public static bool PexMode { get; private set; }


    /// <summary>
    /// Defaults: throw on failed assertions and log debug assertions.
    /// </summary>
    static InternalError()
    {
      ThrowException = true;
      SystemAssert = true;
      PexMode = false;
    }


    /// <summary>
    /// Sets <see cref="ThrowException">ThrowException</see>, <see cref="SystemAssert">SystemAssert</see>, and <see cref="PexMode">PexMode</see> accordingly.
    /// </summary>
    public static void EnablePexMode()
    {
      // PexMode cannot be turned off again once enabled.
      PexMode = true;
      ThrowException = false;
      SystemAssert = false;
    }


    /// <summary>
    /// Shows an assertion with the given message.
    /// </summary>
    /// <param name="message">Optional message to be logged.</param>
    public static void ShowAssertion(string message = null)
    {
      DebugAssert(false, message);
    }


    /// <summary>
    /// Core function of the assertion class to show errors.
    /// </summary>
    /// <param name="condition">
    /// True if the assertion shows no error, false if an error is to be shown.
    /// </param>
    /// <param name="message">
    /// Optional message to displayed by the debug message.
    /// </param>
    /// <returns>True if a debug message was shown, else <strong>false</strong>.</returns>
    [InternalError.AssertionMethod]
    public static bool DebugAssert([InternalError.AssertionCondition(InternalError.AssertionConditionType.IS_TRUE)] bool condition, string message = null)
    {
      if (condition)
      {
        return false;
      }
      if (SystemAssert)
      {
        // Logged at debug level, so it is dropped when the logger level is above debug.
        message = message ?? "Wrong implementation/assertion!";
        LogManager.GlobalLogger.LogDebug(message);
      }
      return true;
    }

    /// <summary>
    /// Core function of the assertion class to show errors.
    /// </summary>
    /// <param name="message">Optional message to displayed by the ERROR message.</param>
    public static void ShowError(string message = null)
    {
      if (SystemAssert)
      {
        message = message ?? "ERROR: Wrong implementation/Assertion!";
      }
    }


    /// <summary>
    /// Checks if a given function argument fulfills its local conditions.
    /// </summary>
    /// <param name="condition">
    /// Condition to be fulfilled. If <strong>false</strong>, a Class.FunctionException is thrown.
    /// </param>
    /// <param name="message">Optional message to be logged before the internal error exception is thrown.</param>
    /// <returns>
    /// True if the condition is <strong>false</strong>, otherwise <strong>false</strong>.
    /// </returns>
    /// <exception cref="InternalErrorException">If the condition is not fulfilled.</exception>
    [AssertionMethod]
    public static bool AssertArgument([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message = null)
    {
      // Returns true when the argument failed, so callers return early on true.
      return Assert(condition, message);
    }


    [AssertionMethod]
    public static bool AssertStreamArgument(Stream data, bool write, string message = null)
    {
      if (AssertArgument(data != null, message))
      {
        return true;
      }
      // Checks write access in write mode and read access otherwise.
      if (AssertArgument(!write || data.CanWrite, message))
      {
        return true;
      }
      if (AssertArgument(write || data.CanRead, message))
      {
        return true;
      }
      return false;
    }


    [AssertionMethod]
    public static bool AssertPathArgument(string data, string message = null)
    {
      if (AssertArgument(!String.IsNullOrEmpty(data), message))
      {
        return true;
      }
      try
      {
        // Called only to trigger an exception on invalid path characters.
        Path.IsPathRooted(data);
      }
      catch (Exception)
      {
        return AssertArgument(false, message);
      }

      return false;
    }


    [AssertionMethod]
    public static bool AssertListArgument(IEnumerable data, string message = null)
    {
      if (AssertArgument(data != null, message))
      {
        return true;
      }
      // Null items fail the check; for dictionaries the items are entries, then keys and values
      // are checked too.
      foreach (var item in data)
      {
        if (AssertArgument(item != null, message))
        {
          return true;
        }
      }
      var dict = data as IDictionary;
      if (dict != null)
      {
        foreach (var key in dict.Keys)
        {
          if (AssertArgument(key != null, message))
          {
            return true;
          }
        }
        foreach (var value in dict.Values)
        {
          if (AssertArgument(value != null, message))
          {
            return true;
          }
        }
      }
      return false;
    }


    /// <summary>
    /// Checks if a given condition fulfills its conditions.
    /// </summary>
    /// <param name="condition">
    /// Condition to be fulfilled. If <strong>false</strong>, a Class.FunctionException is thrown if <c>ThrowException</c> is set.
    /// </param>
    /// <param name="message">
    /// Optional message of the thrown or logged exception.
    /// </param>
    [AssertionMethod]
    public static bool Assert([InternalError.AssertionCondition(InternalError.AssertionConditionType.IS_TRUE)] bool condition, string message = null)
    {
      /// If condition is not fulfilled
      if (!condition)
      {
        message = message ?? "Wrong implementation/Assertion!";

        /// If condition is not fulfilled and the system should throw an error ...
        try
        {
          // Thrown and caught at once so a real exception object, with a stack trace, is either
          // rethrown or logged.
          throw new InternalErrorException(message);
        }
        catch (System.Exception e)
        {
          if (ThrowException)
          {
            throw;
          }
          else
          {
            LogManager.GlobalLogger.LogException("Exception: ", e);
          }
        }
      }

      // True means the condition failed, which matches the other Assert methods.
      return !condition;
    }    // Assert
  }
}
