using System.Collections.Generic;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The client's own services (PatchManager, DataManager, RestfulGameService) against the stand-in game
    /// server on 127.0.0.1, wired as the start wires them.
    /// </summary>
    public class GameServerFlowTests
    {
        [Fact]
        public void RegisterSyncPlayAndPassAStageShowTheServersAnswersInTheClient()
        {
            using (TestWorld world = new TestWorld())
            {
                // Start-up: status, registration, then the patch files.
                world.Patch();
                Assert.False(string.IsNullOrEmpty(Player.Instance.UserId));

                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, band) => { band?.ForEach(c => data.Inventory.AddToDeck(1, c, c.MusicianType)); done(e); })));
                // The player seats them, as the guided tutorial's band step does.
                Assert.Null(TestWorld.Await(done => data.UpdateDecks(DecksUpdate.GetFromInventory(data.Inventory), done)));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                List<Character> deck = data.Inventory.FindByDeck(1);
                Assert.Equal(3, deck.Count);
                int coins = Player.Instance.Coins;
                int stamina = Player.Instance.Stamina;

                Stage stage = data.FindCurrentStage();
                JSONNode battle = null;
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => { battle = d; done(e); })));
                Assert.Equal(stage.Rounds, battle["phantomKeys"].Count);

                Assert.Null(TestWorld.Await(done => data.PassStage(stage, deck, null, null, null, 7, null, done)));
                StagePassedSummary summary = data.StagePassedSummary;
                Assert.Equal(stage.Id, Player.Instance.UserProgress.LastPassedStageId);
                Assert.NotEqual(stage.Id, data.FindCurrentStage().Id);
                Assert.Equal(summary.exp, data.Inventory.FindById(deck[0].Id).Exp);
                Assert.Equal(summary.itemDrops.phantomKeys.Count, data.Inventory.FindAllPhantomKeys().Count);

                // The session is spent: a second pass is refused and changes nothing.
                string again = TestWorld.Await(done => data.PassStage(stage, deck, null, null, null, 7, null, done));
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.GAME_SESSION_DOES_NOT_EXISTS), again);

                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(coins + summary.coins, Player.Instance.Coins);
                Assert.Equal(stamina - stage.Stamina, Player.Instance.Stamina);
            }
        }
    }
}
