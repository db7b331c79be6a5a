namespace Ixnetix
{
    /// <summary>
    /// Маркетплейс или программа маркетплейса, с экрана которой распознаётся номер ячейки.
    /// Хранится в настройках числом ("mode"), поэтому порядок значений менять нельзя.
    /// </summary>
    public enum MARKETPLACE_MODE
    {
        WILDBERRIES_NPOS,
        WILDBERRIES_NPOS_PLUS,
        WILDBERRIES_DESKTOP,
        OZON,
        YANDEX,
        YANDEX_PARTNER
    }

    /// <summary>
    /// Этап обучения: главная страница, панель настроек, после настроек, выбор ПВЗ.
    /// </summary>
    public enum TUTORIAL_STAGE
    {
        MAIN,
        SETTINGS,
        AFTER_SETTINGS,
        PVZ
    }
}
