/*
 * Drives workout, slope, FTP-test and route trainings second by second and checks what they
 * decide. The decisions covered are target power, trainer commands, FTP results, refused
 * companion-app actions, disabled buttons and refused activities. Riders get a flat route from
 * Flat, a PowerSensor whose value the test sets, and a plan built from Interval segments by Plan.
 * Ride advances them one update per second. IoC is swapped in the constructor and restored in
 * Dispose. xUnit builds a new instance for each test, so every test gets a fresh swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Tests.Support;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjust;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjustment;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.Training.FtpTest;
using UnityEngine.UIElements;
using Xunit;
using SegmentType = Sydenor.Backend.Workout.Model.SegmentType;
using WorkoutSegment = Sydenor.Backend.Workout.Model.WorkoutSegment;
using WorkoutType = Sydenor.Backend.Workout.WorkoutType;

namespace Sydenor.Tests.Backend.Training
{
    /// <summary>
    /// The rules a workout ride rests on: what the trainer is asked for in ERG and slope modes, what an FTP test finds, and
    /// which rides the activity upload refuses. Riders ride a flat 100 km line with the power a sensor gives.
    /// </summary>
    public class WorkoutRulesTests : IDisposable
    {
        /// <summary>
        /// FTP-type intervals are percentages of this 200: 50 gives the 100 W checked below.
        /// </summary>
        private const double Ftp = 200, Weight = 75;
        /// <summary>
        /// Kept so that Dispose can put back the resolver the constructor replaces.
        /// </summary>
        private readonly Func<Type, string, object> ioc = IoC.GetInstance;

        /// <summary>
        /// Only IEventAggregator resolves, to a new instance on each request. Every other type
        /// comes back null.
        /// </summary>
        public WorkoutRulesTests() => IoC.GetInstance = (type, _) => type == typeof(IEventAggregator) ? new EventAggregator() : null;

        public void Dispose() => IoC.GetInstance = ioc;

        /// <summary>
        /// Never raises SampleChanged and ignores its handlers, so the rider only sees Power when
        /// it reads the current values.
        /// </summary>
        private sealed class PowerSensor : ISampleSource
        {
            public double Power;
            public event EventHandler<TrainingSample> SampleChanged { add { } remove { } }
            public IEnumerable<SydenorAttribute> SupportedAttributes => new[] { SydenorAttribute.Power };
            public IEnumerable<TrainingSample> CurrentValues => new[] { CurrentValue(SydenorAttribute.Power) };
            public TrainingSample CurrentValue(SydenorAttribute attribute) => new(attribute, Power, TimeSpan.Zero);
        }

        /// <summary>A smart trainer that keeps the commands it is sent.</summary>
        private sealed class Trainer : BaseDevice
        {
            /// <summary>
            /// Every command sent, in order. The tests read the last one.
            /// </summary>
            public readonly List<Command> Sent = new();

            public Trainer() : base(new DeviceInfo.DeviceInfoBuilder("trainer", ConnectionInterface.BLE)
                .WithSourceTypes(DeviceSourceType.CyclingControllable).Build(), null) { }

            /// <summary>
            /// Both the ERG power target and the sim slope parameters are accepted, so either kind
            /// of command can be sent.
            /// </summary>
            public override CommandType SupportedCommands => CommandType.SetTargetPower | CommandType.SetSimParameters;

            public override bool SendCommand(Command command)
            {
                Sent.Add(command);
                return true;
            }
        }

        /// <summary>The trainings as the training loop drives them, once a second.</summary>
        private sealed class Workout : WorkoutTraining
        {
            public Workout(WorkoutRider rider) : base(rider, DefaultRoute.WorkoutDefaultRecommendedRoute, Guid.NewGuid()) { }
            /// <summary>
            /// Exposes the protected resistance step and returns its result.
            /// </summary>
            public bool Resist(ResistanceController trainer) => UpdateResistanceCycling(trainer);
        }

        private sealed class SlopeWorkout : SlopeControlWorkoutTraining
        {
            /// <summary>
            /// The slope the rider chose, as a fraction: 0.2 is 20%.
            /// </summary>
            public SlopeWorkout(FreeRideRider rider, float slope) : base(rider, DefaultRoute.WorkoutDefaultRecommendedRoute, slope, Guid.NewGuid()) { }
            public bool Resist(ResistanceController trainer) => UpdateResistanceCycling(trainer);
        }

        private static RiderSettings Flat()
        {
            var line = new Trajectory();
            // The two points share an altitude and lie 0.9 degrees of latitude apart, about 100
            // km. This matches the distances 0 and 100000.
            line.Load(new[] { new GeoPoint(50, 14, 200), new GeoPoint(50.9, 14, 200) }, new[] { 0d, 100000d });
            return new RiderSettings { Weight = Weight, BikePhysicalModelProperties = BikePhysicalModelProperties.DefaultRoad, Route = line };
        }

        /// <summary>
        /// Without end, the segment is constant (or of the given kind) from value to value. With
        /// end, it is a ramp from value to end. Cadence always has the range 80 to 90.
        /// </summary>
        private static WorkoutSegment Interval(float seconds, SegmentType type, float value, float end = float.NaN, bool test = false,
            IntervalType kind = IntervalType.Constant) =>
            new(seconds, float.IsNaN(end) ? kind : IntervalType.Ramp, PhaseType.Training, type, value, value, float.IsNaN(end) ? value : end,
                SegmentType.Cadence, 80, 90, test, 3);

        /// <summary>
        /// The contract starts with no intervals, and the segments are added after construction.
        /// The WorkoutType cast goes through int between the two enums.
        /// </summary>
        private static WorkoutDetail Plan(WorkoutType type, params WorkoutSegment[] intervals)
        {
            var detail = new WorkoutDetail(new WorkoutDetailContractData
            {
                Id = 1, Name = "Plan", WorkoutType = (ArApp.Bff.Model.Response.WorkoutType)(int)type, Duration = intervals.Sum(i => i.Duration),
                Intervals = new List<ArApp.Bff.Model.Response.WorkoutSegment>()
            }, false);
            detail.Intervals.AddRange(intervals);
            return detail;
        }

        private static void Ride(SydenorRider rider, PowerSensor sensor, double power, int fromSecond, int toSecond)
        {
            sensor.Power = power;
            // Updates run for t = fromSecond+1 through toSecond. Ride(…, 0, 30) therefore makes 30
            // updates, and consecutive calls continue without a gap.
            for (var t = fromSecond + 1; t <= toSecond; t++) rider.Update(t, t);
        }

        [Fact]
        public void ErgTargetFollowsTheIntervalsRampAndTheRidersEffortAndSlopesGoToTheTrainerAsSlopes()
        {
            var sensor = new PowerSensor();
            // The plan is 60 s at 50% FTP, a 100 s ramp from 50% to 100%, 60 s on a 4% slope, and
            // 60 s of free ride.
            var rider = new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.Workout,
                Interval(60, SegmentType.Ftp, 50), Interval(100, SegmentType.Ftp, 50, 100), Interval(60, SegmentType.Slope, 4),
                Interval(60, SegmentType.Power, 0, kind: IntervalType.FreeRide)));
            var workout = new Workout(rider);
            var effort = new WorkoutEffortController(workout);
            var modified = new List<WorkoutDetail>();
            effort.OnWorkoutModified += modified.Add;

            Ride(rider, sensor, 150, 0, 30);
            // At t=30 the rider is in the first interval: 50% of 200 is 100 W.
            Assert.Equal(100, workout.TargetPower, 3);
            Ride(rider, sensor, 150, 30, 110);
            // At t=110 the rider is 50 s into the 100 s ramp: 50 + 50·50/100 = 75% of 200, which
            // is 150 W.
            Assert.Equal(150, workout.TargetPower, 3);

            effort.IncreaseResistance();
            effort.IncreaseResistance();
            // Two increases give 165 = 150 × 1.1. The modified plan shows the first interval at 55
            // = 50 × 1.1.
            Assert.Equal(165, workout.TargetPower, 3);
            Assert.Equal(55, modified.Last().Intervals[0].PrimaryValue, 3);
            for (var i = 0; i < 20; i++) effort.IncreaseResistance();
            Assert.True(effort.MultiplicatorAtMaximum);
            // The multiplier stops at 1.5: 150 × 1.5 = 225.
            Assert.Equal(225, workout.TargetPower, 3);
            // Back to a multiplier of 1, so the later checks see the plain plan.
            effort.ResetResistance();

            effort.SkipSegment();
            Ride(rider, sensor, 150, 110, 111);
            Assert.Equal(2, workout.CurrentIntervalIndex);
            // The skipped ramp keeps only the 50 s ridden, and the next update is already in the
            // slope interval.
            Assert.Equal(50, workout.Intervals[1].Duration, 3);
            Assert.Single(effort.EffortData.Skips);
            // A slope interval sets no power target.
            Assert.True(double.IsNaN(workout.TargetPower));

            var trainer = new Trainer();
            Assert.True(workout.Resist(new ResistanceController(trainer, null)));
            Assert.Equal(CommandType.SetSimParameters, trainer.Sent.Last().Type);
            // The plan's 4 reaches the trainer as a sim slope of 0.04.
            Assert.Equal(0.04, ((SimModeParameters)trainer.Sent.Last().Parameters).Slope, 6);

            Ride(rider, sensor, 150, 111, 171);
            // 60 + 50 + 60 = 170, so at t=171 the rider is in the free-ride interval.
            Assert.Equal(3, workout.CurrentIntervalIndex);
            Assert.True(double.IsNaN(workout.TargetPower));
            workout.Resist(new ResistanceController(trainer, null));
            // The free-ride interval also goes to the trainer as a slope, 0.03 here.
            Assert.Equal(0.03, ((SimModeParameters)trainer.Sent.Last().Parameters).Slope, 6);

            var slopeRider = new FreeRideRider(Flat(), sensor, 1, "anna", Ftp, false, global::Sydenor.Backend.Workout.ControlWorkout.ControlWorkoutType.Slope);
            var slopeWorkout = new SlopeWorkout(slopeRider, 0.2f);
            slopeWorkout.Resist(new ResistanceController(trainer, null));
            // A slope-control training sends its slope through FlattenSlope, not as the raw 0.2.
            Assert.Equal(RiderPhysics.FlattenSlope(0.2), ((SimModeParameters)trainer.Sent.Last().Parameters).Slope, 6);
        }

        [Fact]
        public void FtpTestsGiveTheirShareOfTheTestPowerOnlyOnceTheTestIsRidden()
        {
            var sensor = new PowerSensor();
            // The plan is 300 s of warm-up, a 1200 s test interval at 100% and 300 s of cooldown.
            var rider = new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.FtpTest20Minutes,
                Interval(300, SegmentType.Ftp, 60), Interval(1200, SegmentType.Ftp, 100, test: true), Interval(300, SegmentType.Ftp, 50)));
            var workout = new Workout(rider);
            var test = WorkoutFtpTestControllerFactory.Create(WorkoutType.FtpTest20Minutes, workout);
            var shown = new List<FtpTestInfoViewContent>();
            test.TestInfoViewUpdateAction = shown.Add;

            Ride(rider, sensor, 120, 0, 300);
            // At t=300 the rider is still in the warm-up, so the test has not started.
            Assert.Equal(FtpTestState.NotStarted, test.UpdateTest());
            Ride(rider, sensor, 250, 300, 301);
            // One second into the test interval, the test runs but has no result yet.
            Assert.Equal(FtpTestState.Running, test.UpdateTest());
            Assert.Null(test.FtpResult);
            Ride(rider, sensor, 250, 301, 1500);
            // The test interval ends at t=1500. The last 10 s are cooldown at a lower power.
            Ride(rider, sensor, 100, 1500, 1510);
            Assert.Equal(FtpTestState.Finished, test.UpdateTest());
            // 238 matches 95% of the 250 W ridden through the test, 237.5, rounded.
            Assert.Equal(238, test.FtpResult.Ftp);
            // The training carries the same result object the controller found.
            Assert.Same(test.FtpResult, workout.FtpTestResult);
            Assert.Equal(FtpTestInfoViewType.Cooldown, shown.Last().Type);

            var rampRider = new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.RampTest,
                Interval(60, SegmentType.Power, 100), Interval(60, SegmentType.Power, 200, test: true), Interval(60, SegmentType.Power, 260, test: true),
                Interval(60, SegmentType.Power, 100)));
            var ramp = WorkoutFtpTestControllerFactory.Create(WorkoutType.RampTest, new Workout(rampRider));
            ramp.TestInfoViewUpdateAction = shown.Add;
            // After 61 s the rider is in the first test interval, and UpdateTest there starts the
            // ramp test.
            Ride(rampRider, sensor, 250, 0, 61);
            ramp.UpdateTest();
            // The two test intervals end at t=180, so t=190 is in the final interval.
            Ride(rampRider, sensor, 250, 61, 190);
            Assert.Equal(FtpTestState.Finished, ramp.UpdateTest());
            // 195 matches 75% of 260, the target of the last test interval reached.
            Assert.Equal(195, ramp.FtpResult.Ftp);

            var quitter = new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.RampTest,
                Interval(60, SegmentType.Power, 100), Interval(60, SegmentType.Power, 200, test: true)));
            var quit = WorkoutFtpTestControllerFactory.Create(WorkoutType.RampTest, new Workout(quitter));
            quit.TestInfoViewUpdateAction = shown.Add;
            Ride(quitter, sensor, 100, 0, 30);
            // Ending during the warm-up still leaves a result, and it is marked unsuccessful.
            quit.Terminate();
            Assert.False(quit.FtpResult.Success);
            // A plain workout has no FTP test, so the factory refuses it.
            Assert.Throws<ArgumentException>(() => WorkoutFtpTestControllerFactory.Create(WorkoutType.Workout, new Workout(quitter)));
        }

        [Fact]
        public void ARampTestsPageOffersNoFtpControlAndAWorkoutsPageTheRidersFtp()
        {
            // Builds the page's view model from contract data that carries only the workout type.
            string Control(ArApp.Bff.Model.Response.WorkoutType type) =>
                new WorkoutButtonsViewModel(new ArApp.Bff.Model.Content.Response.Workout.WorkoutButtonsViewModelContractData { WorkoutType = type }).FtpControl.ToString();

            Assert.Equal("None", Control((ArApp.Bff.Model.Response.WorkoutType)(int)WorkoutType.RampTest));
            Assert.Equal("UserFtp", Control((ArApp.Bff.Model.Response.WorkoutType)(int)WorkoutType.Workout));
        }

        [Fact]
        public void TheCompanionAppChangesTheResistanceOnlyWhenTheRidersButtonsWouldAllowIt()
        {
            // The fake customization manager answers only GetPauseButtonWidget, with the default
            // for the variant it is given. Anything else returns null.
            using var ioc = new TestIoC(new EventAggregator(), Fake<IRideScreenCustomizationManager>.Of((name, args) =>
                name == nameof(IRideScreenCustomizationManager.GetPauseButtonWidget) ? PauseButtonWidgetCustomization.CreateDefault((RideScreenVariant)args[0]) : null));
            // Builds the named buttons, value box and label, then initialises the widget with the
            // effort and test controllers and the training. The widget is returned as the
            // companion-app message handler.
            IHandle<CompAppActionMessage> Widget(WorkoutTraining training, WorkoutEffortController effort, IWorkoutFtpTestController test)
            {
                var controls = new VisualElement { name = "AdjustmentControls" };
                foreach (var name in new[] { "Increase", "Decrease", "PauseButton", "Skip" }) controls.Add(new Button { name = name });
                var valueBox = new VisualElement { name = "AdjustedValueBox" };
                valueBox.Add(new Label { name = "Label" });
                var root = new VisualElement();
                root.Add(controls);
                root.Add(valueBox);
                var widget = new WorkoutAdjustmentWidget(root);
                widget.Init(effort, test);
                widget.SetTraining(training);
                return widget;
            }

            void Refused(IHandle<CompAppActionMessage> app, WorkoutTraining training, CompAppIncomingActionType action)
            {
                // A refused action must neither throw nor move the multiplier away from 1.
                var thrown = Record.Exception(() => app.Handle(new CompAppActionMessage(action)));
                Assert.Equal(1, training.EffortMultiplicator, 6);
                Assert.Null(thrown);
            }

            // A workout not yet started: the on-screen buttons are off, so is the app's.
            var sensor = new PowerSensor();
            var workout = new Workout(new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.Workout, Interval(600, SegmentType.Ftp, 60))));
            // The training has not started and has no test controller.
            Refused(Widget(workout, new WorkoutEffortController(workout), null), workout, CompAppIncomingActionType.IncreasePower);

            // A ramp test: the effort may be reset before the test, not while it runs.
            var rampRider = new WorkoutRider(Flat(), sensor, 1, "anna", Ftp, Plan(WorkoutType.RampTest,
                Interval(60, SegmentType.Power, 100), Interval(60, SegmentType.Power, 200, test: true), Interval(60, SegmentType.Power, 100)));
            var ramp = new Workout(rampRider);
            var effort = new WorkoutEffortController(ramp);
            var test = WorkoutFtpTestControllerFactory.Create(WorkoutType.RampTest, ramp);
            // Gives the test a view update that does nothing.
            test.TestInfoViewUpdateAction = _ => { };
            var app = Widget(ramp, effort, test);
            effort.DecreaseResistance();
            app.Handle(new CompAppActionMessage(CompAppIncomingActionType.ResetPower));
            // The decrease lowered the multiplier, and the app's reset before the test brings it
            // back to 1.
            Assert.Equal(1, ramp.EffortMultiplicator, 6);

            Ride(rampRider, sensor, 250, 0, 61);
            // At t=61 the ramp test is running, so both power changes must be refused.
            Assert.Equal(FtpTestState.Running, test.UpdateTest());
            Refused(app, ramp, CompAppIncomingActionType.IncreasePower);
            Refused(app, ramp, CompAppIncomingActionType.DecreasePower);
        }

        [Fact]
        public void TheFreeStyleTargetCannotBeRaisedOnAScreenGivenAnotherTraining()
        {
            var zones = new UserZonesContainer { Zones = new[] { new UserZoneItemsContainer { Type = ZoneType.Power } } };
            // The profile manager returns a single power zone for GetUserZones and null for
            // everything else.
            using var ioc = new TestIoC(new EventAggregator(), Fake<IUserProfileManager>.Of((name, _) => name == nameof(IUserProfileManager.GetUserZones) ? zones : null));
            var root = new VisualElement();
            var increase = new Button { name = "Increase" };
            var decrease = new Button { name = "Decrease" };
            var valueLine = new VisualElement { name = "ValueLine" };
            valueLine.Add(new Label { name = "Value" });
            var zoneLine = new VisualElement { name = "ZoneLine" };
            zoneLine.Add(new VisualElement());
            foreach (var part in new[] { increase, decrease, valueLine, zoneLine }) root.Add(part);
            // The buttons and lines are added straight to the root that the widget is built on.
            var widget = new FreeStyleWorkoutAdjustWidget(root);

            var workout = new Workout(new WorkoutRider(Flat(), new PowerSensor(), 1, "anna", Ftp, Plan(WorkoutType.Workout, Interval(600, SegmentType.Ftp, 60))));
            widget.SetTraining(workout);
            // A workout training is not a free-style one, so both buttons stay off.
            Assert.False(increase.IsSoftEnabled());
            Assert.False(decrease.IsSoftEnabled());
            widget.SetTraining(null);
            // Clearing the training does not switch them back on.
            Assert.False(increase.IsSoftEnabled());
        }

        [Fact]
        public void TheActivityOfARideUnderHalfAMinuteIsRefused()
        {
            var sensor = new PowerSensor();
            var rider = new RouteRider(Flat(), sensor, 1, "anna", Ftp);
            var ride = new RouteTraining(rider, Guid.NewGuid(), DefaultRoute.WorkoutDefaultRecommendedRoute, ActivityTrainingType.Route);
            // Twenty updates make a 20 s ride, under the half-minute limit.
            Ride(rider, sensor, 200, 0, 20);

            var factory = new TrainingActivityFactory(new WindowsPlatformMethods(), BuildConfig.GetInstance());
            var refused = Assert.Throws<ActivityValidationException>(() => factory.CreateActivity(ride));
            // The refusal comes with Error severity.
            Assert.Equal(Severity.Error, refused.Severity);
        }
    }
}
