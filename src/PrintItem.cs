internal struct PrintItem
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsEnabled { get; set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="title">タイトル</param>
    public PrintItem(int id, string title) : this(id, title, null, false)
    {
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="title">タイトル</param>
    /// <param name="description">説明</param>
    /// <param name="isEnabled">有効か否か</param>
    public PrintItem(int id, string title, string description, bool isEnabled) : this()
    {
        Id = id;
        Title = title;
        Description = description;
        IsEnabled = isEnabled;
    }
}
