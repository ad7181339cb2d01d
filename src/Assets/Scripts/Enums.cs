namespace Assets.Scripts
{
    /// <summary>
    /// Starter is set by VehicleEntryItem. Reaching a Station ends the hand-off between items.
    /// </summary>
    public enum LevelItemType
    {
        Road,
        Switch,
        Station,
        Starter
    }

    /// <summary>
    /// Sent with OnGameEnd. Vehicles stop for every value.
    /// </summary>
    public enum GameResultType
    {
        Complete,
        Quit,
        Restart,
        GameOver
    }

    /// <summary>
    /// No explicit values, so members are numbered by position. Inserting one renumbers the later
    /// ones.
    /// </summary>
    public enum MenuPage
    {
        DAILY_GIFT, // gift page
        GAME_COMPLETE, // complete or fail page
        GAME_OVER,
        GAME_OVER_OFFER,

        GAME_PAUSE, // pause page on game
        IN_GAME, // in game page

        LEVEL_SELECTION, // selecting level to play
        MAIN, // starting page

        OPTIONS, // game option page
        POWER_UPS, // bonus selecting page
        SHOPPING, // buying some bonus
        INFO,
        LEVEL_TYPE_SELECTION,
    }

    /// <summary>
    /// Also numbered by position, like MenuPage.
    /// </summary>
    public enum Modals
    {
        SIGN_IN,
        CONFIRM_QUIT_GAME,
        WAITING,
        INFO,
        ERROR
    }
}
