// Stand-in of the host CAD program's API (Autodesk.Revit.DB transactions and failures): not the real
// library. A transaction hands the failures posted in it to its preprocessor on Commit and keeps
// what remains as the document's warnings.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Commit here returns nothing, whereas Revit's Commit returns a TransactionStatus.
  /// </summary>
  public class Transaction
  {
    private Document _doc;
    private string _name;
    private FailureHandlingOptions _options = new FailureHandlingOptions();
    public List<FailureMessageAccessor> _failures = new List<FailureMessageAccessor>();

    public Transaction(Document doc, string name)
    {
      _doc = doc;
      _name = name;
    }

    public FailureHandlingOptions GetFailureHandlingOptions()
    {
      return _options;
    }

    public void SetFailureHandlingOptions(FailureHandlingOptions options)
    {
      _options = options;
    }

    public void Start()
    {
      _doc._open = this;
    }

    public void Commit()
    {
      FailuresAccessor accessor = new FailuresAccessor(_name, _failures);
      if (_options._preprocessor != null)
        _options._preprocessor.PreprocessFailures(accessor);
      _doc._warnings.AddRange(accessor.GetFailureMessages());
      _doc._open = null;
    }
  }

  public class FailureHandlingOptions
  {
    public IFailuresPreprocessor _preprocessor;

    public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
    {
      _preprocessor = preprocessor;
    }
  }

  public interface IFailuresPreprocessor
  {
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
  }

  public enum FailureProcessingResult { Continue }

  public class FailuresAccessor
  {
    private string _transaction_name;
    private List<FailureMessageAccessor> _messages;

    public FailuresAccessor(string transaction_name, IEnumerable<FailureMessageAccessor> messages)
    {
      _transaction_name = transaction_name;
      _messages = new List<FailureMessageAccessor>(messages);
    }

    public string GetTransactionName()
    {
      return _transaction_name;
    }

    // A copy, so a warning can be deleted while the list is walked.
    public IList<FailureMessageAccessor> GetFailureMessages()
    {
      return new List<FailureMessageAccessor>(_messages);
    }

    public void DeleteWarning(FailureMessageAccessor message)
    {
      _messages.Remove(message);
    }
  }

  public class FailureMessageAccessor
  {
    private FailureDefinitionId _id;
    private string _text;

    public FailureMessageAccessor(FailureDefinitionId id, string text)
    {
      _id = id;
      _text = text;
    }

    public FailureDefinitionId GetFailureDefinitionId()
    {
      return _id;
    }

    public string GetDescriptionText()
    {
      return _text;
    }
  }

  public class FailureDefinitionId
  {
    public Guid Guid;

    public FailureDefinitionId(Guid guid)
    {
      Guid = guid;
    }

    public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b)
    {
      return Equals(a?.Guid, b?.Guid);
    }

    public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b)
    {
      return !(a == b);
    }

    public override bool Equals(object obj)
    {
      return this == obj as FailureDefinitionId;
    }

    public override int GetHashCode()
    {
      return Guid.GetHashCode();
    }
  }

  public static class BuiltInFailures
  {
    public static class EnergyAnalysisFailures
    {
      /// <summary>
      /// A new Guid on each run, whereas Revit's built-in failure ids are fixed.
      /// </summary>
      public static readonly FailureDefinitionId RoomNotPlacedWarn = new FailureDefinitionId(Guid.NewGuid());
    }
  }
}
