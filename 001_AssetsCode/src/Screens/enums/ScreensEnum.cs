namespace Assets.Code.Screens.enums {
  public enum ScreensEnum : byte {
    Start, CarSelect, LevelSelect, WorldSelect, WorldUnlock, NoAds, Play, LevelFinished, ParentalGate, Settings,
    MiniGames, MiniGamePuzzle, PuzzleSolve, MiniGameMemory, MiniGameMatchShapes, MiniGameBalloonPopping, MiniGameColoring
  }

  public enum MascotTriggers : byte { eyes, jump, sad, scale, talk }
}
