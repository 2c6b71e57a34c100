namespace ObreRel
{
  /// <summary>
  /// Operation result.
  /// </summary>
  public class OperationResult
  {
    /// <summary>
    /// True when unsuccessful.
    /// </summary>
    public bool IsError { get; set; }

    /// <summary>
    /// In case of error message.
    /// </summary>
    public string Message { get; set; }
  }

  /// <summary>
  /// Operation result with data T.
  /// </summary>
  public class OperationResult<T>
  {
    public OperationResult()
    {
    }

    public OperationResult(T data)
    {
      Data = data;
    }

    /// <summary>
    /// True when unsuccessful.
    /// </summary>
    public bool IsError { get; set; }

    public T Data { get; set; }

    /// <summary>
    /// In case of error message.
    /// </summary>
    public string Message { get; set; }
  }
}
