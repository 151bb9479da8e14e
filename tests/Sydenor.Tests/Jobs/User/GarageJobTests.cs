using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Tests.Support;
using Sydenor.UI.Common.Models;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Garage;
using Sydenor.UI.UIToolkit.Garage.Avatar;
using UnityEngine.UIElements;
using Xunit;

namespace Sydenor.Tests.Jobs.User
{
    public class GarageJobTests
    {
        [Fact]
        public void Anna_equips_a_preset_recolours_a_part_buys_a_helmet_and_is_refused_a_frame_she_cannot_afford()
        {
            using var servers = AppServersProcess.Start();
            using var player = new PlayerRun();

            var lines = Riders.AnnaOnDashboard(player, new[]
            {
                "click MenuButton", "click CustomisationButton", "wait 2",
                // Edit avatar: the other gender's card swaps with the preview; back to her own, then Back returns to the presets.
                "click EditAvatar", "wait 3", "show", "click SelectButton", "wait 1", "show", "click SelectButton", "wait 1", "click BackButton", "wait 2",
                // The ready-made presets: the second one is equipped as a preset of her own.
                "click SydenorPresetsButton", "wait 2", "click Tile#2", "click EquipButton", "wait 2", "show",
                // Edit avatar again, now with a preset of her own (of her gender only): it loads, the other gender's card alone shown.
                "click EditAvatar", "wait 3", "show", "click BackButton", "wait 2",
                // The garage on that preset: the helmet in another colour, then the aero helmet (200 of her 300 coins).
                "click EditButton", "wait 3", "click Tile", "wait 2", "click ColorPicker/#1", "click EquipButton", "wait 2",
                "click Tile#2", "click BuyButton", "wait 2", "show",
                // The time-trial frame costs 1,000 coins.
                "click BackButton", "wait 2", "click Tile#3", "wait 2", "click Tile#2", "click BuyButton", "wait 2", "show", "quit"
            });

            var gender = lines.SkipWhile(l => !l.EndsWith("PLAYER > click EditAvatar")).TakeWhile(l => !l.EndsWith("PLAYER > click SydenorPresetsButton")).ToList();
            Assert.Contains(gender, l => l.EndsWith("PLAYER show GenderSelectionScreen"));
            Assert.True(gender.FindIndex(l => l.EndsWith("PLAYER show   \"Male\"")) < gender.FindIndex(l => l.EndsWith("PLAYER show   \"Female\"")), string.Join(Environment.NewLine, lines));
            Assert.Contains(gender, l => l.EndsWith("PLAYER screens: DashboardContentScreen > UserMenuScreen > AvatarPresetSetupScreen"));
            // Each rendered rider re-bakes the scene's reflection probe through its updater, which the scene holds.
            Assert.DoesNotContain(lines, l => l.Contains("at Sydenor.UI.Common.Models.RenderedRiderModelView.OnEnable()"));
            Assert.Contains(lines, l => l.EndsWith("PLAYER show     \"Rainy day (copy)\""));
            var again = lines.SkipWhile(l => !l.EndsWith("PLAYER > click EquipButton")).SkipWhile(l => !l.EndsWith("PLAYER > click EditAvatar")).TakeWhile(l => !l.EndsWith("PLAYER > click BackButton")).ToList();
            Assert.True(again.Any(l => l.EndsWith("PLAYER show   \"Male\"")) && !again.Any(l => l.EndsWith("PLAYER show   \"Female\"")), string.Join(Environment.NewLine, lines));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/wallet/charges 200"));
            var afterPurchase = lines.SkipWhile(l => !l.EndsWith("PLAYER > click BuyButton")).ToList();
            Assert.Contains(afterPurchase, l => l.EndsWith("PLAYER show   \"100\""));
            Assert.Contains(afterPurchase.Zip(afterPurchase.Skip(1)), p => p.First.EndsWith("\"Selected\"") && p.Second.EndsWith("\"AERO HELMET\""));
            Assert.Contains(servers.Lines, l => l.EndsWith("bff POST /arapp-bff/wallet/charges 400"));
            Assert.Contains(lines, l => l.Contains("Charge of \"part\" \"frame-tt\" failed"));
            // Three from the garage, and one from Edit avatar's Back, which saves the body colour as its slider gives it (not
            // in the served form), so the unchanged colour counts as a change.
            Assert.Equal(4, servers.Lines.Count(l => l.EndsWith("bff PUT /arapp-bff/avatars 200")));
        }

        [Fact]
        public void Leaving_the_avatar_editor_before_her_avatar_has_loaded_saves_nothing_and_goes_on_to_close()
        {
            // Back or Escape while the editor still loads: nothing of her avatar is read yet.
            var screen = (GenderSelectionScreen)Activator.CreateInstance(typeof(GenderSelectionScreen), true)!;

            var save = (Task)typeof(GenderSelectionScreen).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(screen, null)!;

            Assert.True(save.IsCompletedSuccessfully, save.Exception?.ToString());
        }

        [Fact]
        public void Pressing_Back_again_while_her_new_gender_is_saved_saves_it_once()
        {
            var saved = new TaskCompletionSource<UserAvatarSetup>();
            var saves = 0;
            var avatars = Fake<IUserAvatarManager>.Of((name, _) => name == nameof(IUserAvatarManager.SaveAndGetCurrentAvatarSetupAsync) && ++saves > 0 ? saved.Task : null);
            using var ioc = new TestIoC(avatars);
            var screen = (GenderSelectionScreen)Activator.CreateInstance(typeof(GenderSelectionScreen), true)!;
            // She was male and picked the female card (a preset of her own), her colour unchanged.
            foreach (var (field, value) in new (string, object)[]
            {
                ("userAvatarManager", avatars), ("originalGender", new AvatarGenderItem { Code = "male" }), ("selectedGender", "female"),
                ("otherGenderPreset", new AvatarGaragePresetData()), ("loadingSpinner", new LoadingSpinner()), ("colorSlider", new ColorSlider()),
                ("avatarView", new AvatarView(new VisualElement())), ("selectMaleButton", new Button()), ("selectFemaleButton", new Button()),
                ("maleAvatar", new VisualElement()), ("femaleAvatar", new VisualElement())
            })
                typeof(GenderSelectionScreen).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(screen, value);

            // Back, and Back (or Escape) again while the save runs.
            screen.Close();
            screen.Close();
            // The save ends (xunit waits for the close's async call).
            saved.SetCanceled();

            Assert.Equal(1, saves);
        }

        [Fact]
        public void Closing_her_presets_while_a_preview_renders_takes_no_snapshot_of_the_destroyed_rider()
        {
            var riderSetUp = new TaskCompletionSource<bool>();
            var assets = Fake<IAssetInstanceManager>.Of((name, _) => name switch
            {
                nameof(IAssetInstanceManager.LoadPrefabsAsync) => Task.FromResult(true),
                nameof(IAssetInstanceManager.GetSetupGender) => Sydenor.Backend.User.UserGender.Female,
                nameof(IAssetInstanceManager.SetupAvatarAsync) => riderSetUp.Task,
                _ => null
            });
            using var ioc = new TestIoC(assets);
            var screen = (AvatarPresetSetupScreen)Activator.CreateInstance(typeof(AvatarPresetSetupScreen), true)!;
            var fields = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(AvatarPresetSetupScreen).GetField("assetInstanceManager", fields)!.SetValue(screen, assets);
            typeof(AvatarPresetSetupScreen).GetField("renderRider", fields)!.SetValue(screen, RenderedRiderModelView.SharedInstance);
            typeof(AvatarPresetSetupScreen).GetField("currentUserSetup", fields)!.SetValue(screen,
                new UserAvatarSetup { Parts = new List<AvatarPart> { new AvatarPart { Id = "body-f", Category = "body" } } });
            ((List<AvatarGaragePresetData>)typeof(AvatarPresetSetupScreen).GetField("genderFilteredPresets", fields)!.GetValue(screen)!)
                .Add(new AvatarGaragePresetData { Title = "Climber", Parts = new List<AvatarPart>() });

            var preview = (Task<UnityEngine.Texture2D>)typeof(AvatarPresetSetupScreen).GetMethod("LoadPresetData", fields)!.Invoke(screen, new object[] { 0 })!;
            // She closes the screen while the rider is set up: the shared rider is destroyed (the screen stack that Close then
            // leaves is not here).
            Assert.Throws<NullReferenceException>(screen.Close);
            riderSetUp.SetResult(true);

            Assert.True(preview.Wait(TimeSpan.FromSeconds(5)));
            Assert.Null(preview.Result);
        }
    }
}
