using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Patch data files, request tokens and server error answers, through Player, the FlatFile repositories,
    /// the token generators and RestfulGameService.
    /// </summary>
    public class DataTests
    {
        private static void WritePatchFile(string path, string text)
        {
            // Patch files are written the way Player encrypts them, which is the form the
            // repositories read.
            Player.EncryptToFile(path, Encoding.UTF8.GetBytes(text));
        }

        // TokenGenerator's documented rule: base64(SHA256(UTF8(salt + password))).
        private static string Sha(string password, string salt)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
        }

        [Fact]
        public void EncryptedPatchFilesAreReadBackByTheRepositories()
        {
            TestWorld.Reset();
            WritePatchFile(Keys.GetPathFilePath(FlatFileStageRepository.chapterDetailsFilename), "1|Prelude|1");
            // Pipe-separated rows, one per line. Stage 10 leaves its ExcludeType field empty and
            // stage 11 gives Wind.
            WritePatchFile(Keys.GetPathFilePath(FlatFileStageRepository.stageDetailsFilename),
                "10|Overture|1|5|1|1||3|Stage_A|0\n11|Finale|2|6|1|1|Wind|4|Stage_B|2");
            WritePatchFile(Keys.GetPathFilePath(FlatFileStageRepository.regionSequenceFilename), "1|1|1");
            WritePatchFile(Keys.GetPathFilePath(FlatFileCharacterDetailsRepository.setDetailsFilename), "3|Quartet");
            WritePatchFile(Keys.GetPathFilePath(FlatFileCharacterDetailsRepository.filename),
                "7|0007|Aria|Wind|3|30|5|0|100|200|300|40|50|0.05|900|120|150|0.1|2|0|Pro|Teen|3");
            // The skill config is one JSON object per line, and its parameter values stay strings.
            WritePatchFile(Keys.CharacterSkillConfigFilepath,
                "{\"id\":5,\"skillTemplate\":\"Shock\",\"parameters\":[{\"name\":\"duration\",\"type\":\"Float\",\"value\":\"2.5\"}]}\n");

            StageRepository stages = new FlatFileStageRepository();
            Stage finale = stages.FindById(11);
            Assert.Equal("Finale", finale.Name);
            Assert.Equal("Prelude", finale.Chapter.Name);
            Assert.Equal(Region.Destra, finale.Region);
            Assert.Equal(ExcludeType.Wind, finale.ExcludeType);
            Assert.Equal("Stage_B", finale.ConfigResource);
            // FindCurrentStage gives stage 10, the first row, here.
            Assert.Equal(10, stages.FindCurrentStage().Id);

            CharacterDetails aria = new FlatFileCharacterDetailsRepository().FindById(7);
            Assert.Equal("Aria", aria.name);
            Assert.Equal(MusicalInstrument.Wind, aria.musicianType);
            // Compared as float so the literal 0.1 and the field's value are in one width.
            Assert.Equal(0.1f, (float)aria.maxCritical);
            Assert.Equal("Quartet", aria.set);

            CharacterSkillConfig shock = new FlatFileCharacterSkillConfigRepository().FindById(5);
            Assert.Equal(CharacterSkillTemplate.Shock, shock.skillTemplate);
            Assert.Equal("2.5", shock.parameters[0].value);
        }

        [Fact]
        public void TokensFollowTheDocumentedFormulas()
        {
            TestWorld.Reset();

            // The salt is "server-salt" followed by the time zone name and then 7, in that order.
            Assert.Equal(Sha("reg-key", "server-salt" + "Asia/Bangkok" + "7"),
                RegistrationTokenGenerator.Generate("reg-key", "Asia/Bangkok", 7));

            // userid, featuring id, extraExp * 10000, combo * 31, "13" for the current stage, "24" for no fugitives.
            string content = "user-1" + "friend-2" + "2500" + "155" + "13" + "24";
            // Hashed twice: the content with the play secret, then that hash with the user salt.
            // 0.25 * 10000 = 2500 and 5 * 31 = 155.
            Assert.Equal(Sha(Sha(content, "play-secret"), "user-salt"),
                StagePassedTokenGenerator.Generate("user-1", "friend-2", "play-secret", "user-salt", 5, true, 0.25));
        }

        [Fact]
        public void ServerErrorCodesAndTransportFailuresBecomeTheProjectsErrors()
        {
            string dir = TestWorld.Reset();
            // With the directory Reset returns, the relative URL "announcements" answers with this
            // body.
            File.WriteAllText(Path.Combine(dir, "announcements"), "{\"errorCode\":\"NOT_ENOUGH_STAMINA\"}");
            RestfulGameService service = new GameObject("GameService").AddComponent<RestfulGameService>();
            service.getAnnouncementsUrl = "announcements";
            string error = null;
            bool done = false;

            service.GetAnnouncements((e, data) => { error = e; done = true; });
            // The answer arrives over frames, and 100 are allowed.
            Assert.True(EngineHost.RunUntil(() => done, 100));
            // An errorCode in the body becomes the matching Errors string.
            Assert.Equal((string)Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_STAMINA), error);

            // Cleared so the second wait covers only the second request.
            done = false;
            // A URL with no file fails in transport, which becomes NETWORK_ERROR.
            service.getAnnouncementsUrl = "missing";
            service.GetAnnouncements((e, data) => { error = e; done = true; });
            Assert.True(EngineHost.RunUntil(() => done, 100));
            Assert.Equal((string)Errors.FromErrorCode(ErrorCode.NETWORK_ERROR), error);
        }
    }
}
