/// <summary>
/// A value type, so assignment copies all four fields.
/// </summary>
internal struct PrintItem
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool IsPassword { get; set; }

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
    /// <param name="isPassword">パスワードか否か</param>
    public PrintItem(int id, string title, string description, bool isPassword) : this()
    {
        // The chained this() is required so that a struct can call auto-property setters inside
        // its constructor.
        Id = id;
        Title = title;
        Description = description;
        IsPassword = isPassword;
    }
}
