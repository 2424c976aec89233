using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Класс-контейнер почтового сообщения.
/// </summary>
public sealed class FloatingTextManager : Dictionary<OuterFixture, FloatingText>
{
    /// <summary>
    /// Шрифт отображения почтовых сообщений.
    /// </summary>
    private readonly SpriteFont font;

    /// <summary>
    /// Стартовая позиция отображения почтового сообщения.
    /// </summary>
    private readonly Vector2 startPosition;

    /// <summary>
    /// Номер линии.
    /// </summary>
    private int currentLineNumber;

    /// <summary>
    /// Список сообщений для удаления.
    /// </summary>
    private List<OuterFixture> toRemoveElementList = new List<OuterFixture>();

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="font">Шрифт.</param>
    /// <param name="startPosition">Стартовая позиция.</param>
    public FloatingTextManager(SpriteFont font, Vector2 startPosition)
    {
        this.font = font;
        this.startPosition = startPosition;
    }

    /// <summary>
    /// Добавить сообщение.
    /// </summary>
    /// <param name="msg">Тип сообщения.</param>
    public void AddDefault(OuterFixture msg)
    {
        // Only one entry is kept per key, and a repeated add is ignored without using up a line
        // number.
        if (ContainsKey(msg))
            return;

        // A key outside the three cases below is added with empty text.
        string value = string.Empty;

        switch (msg)
        {
            case OuterFixture.Msg1:
                value = LocalizedStrings.LocalizedText194;
                break;

            case OuterFixture.Msg2:
                value = LocalizedStrings.LocalizedText195;
                break;

            case OuterFixture.Msg3:
                value = LocalizedStrings.LocalizedText193;
                break;
        }

        AddEntry(msg, value);
    }

    /// <summary>
    /// Добавить сообщение с заданным текстом.
    /// </summary>
    /// <param name="msg">Тип сообщения.</param>
    /// <param name="text">Текст сообщения.</param>
    public void AddEntry(OuterFixture msg, string text)
    {
        // This guard is repeated so that direct callers get the same one-per-key rule.
        if (ContainsKey(msg))
            return;

        // The constant 0.0f and 8.0f values are passed for every entry. Each entry gets the
        // current line number as its slot.
        Add(msg, new FloatingText(startPosition, 0.0f, 8.0f, msg, text, font, currentLineNumber));
        // The counter only grows and is never lowered when entries are removed.
        ++currentLineNumber;
    }

    /// <summary>
    /// Обновление.
    /// </summary>
    /// <param name="deltaTime">Время.</param>
    public void UpdateEntries(float deltaTime)
    {
        // This is the index of the last line number handed out, or -1 if nothing was ever added.
        int count = currentLineNumber - 1;

        foreach (FloatingText condition in Values)
        {
            condition.Update(deltaTime, count);
            if (!condition.isActive)
                toRemoveElementList.Add(condition.Owner);
        }

        // Removal is deferred to here because a Dictionary cannot be changed while its Values are
        // being enumerated.
        foreach (OuterFixture type in toRemoveElementList)
        {
            this.Remove(type);
        }

        // The list is cleared so that it can be reused on the next frame.
        toRemoveElementList.Clear();
    }

    /// <summary>
    /// Отрисовка.
    /// </summary>
    /// <param name="deltaTime">Время.</param>
    /// <param name="spriteBatch">Спрайт.</param>
    public void DrawEntries(float deltaTime, SpriteBatch spriteBatch)
    {
        foreach (FloatingText condition in this.Values)
        {
            condition.Draw(deltaTime, spriteBatch, font);
        }
    }
}
