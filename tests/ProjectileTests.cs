/*
 * Tests fire projectiles through the host onto a map, tick until each projectile is destroyed,
 * then check the motes it threw and the hit points it left. They cover the anti-materiel bullet's
 * dust puffs and repeat hit, and the smoke shell's trail, including the cases where no smoke is
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Verse;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class ProjectileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts its own game and Dispose
        /// ends it.
        /// </summary>
        private readonly Map map = Host.StartGame();

        public void Dispose() => Host.EndGame();

        [Fact]
        public void AntiMaterielBulletThrowsFourDustPuffsAtTheFiringCell()
        {
            // No ticks are run, so these puffs are thrown at the moment of firing.
            Host.Fire("Bullet_AntiMateriel", new IntVec3(5, 0, 5), new IntVec3(20, 0, 5), map);

            List<Mote> puffs = map.listerThings.AllThings.OfType<Mote>().ToList();
            // The first puff has scale 2 and the next three have scale 1.
            Assert.Equal(new[] { 2f, 1f, 1f, 1f }, puffs.Select(x => x.Scale));
            Assert.All(puffs, x => Assert.Equal(new IntVec3(5, 0, 5), x.Position));
        }

        /// <summary>
        /// Expected hit points are written as start minus damage. A weak wall left at 30 - 40 = -10
        /// gets no second hit, and a human or a plain bullet takes only the single 40.
        /// </summary>
        [Theory]
        [InlineData("Bullet_AntiMateriel", "Wall", 300 - 40 - 120)]
        [InlineData("Bullet_AntiMateriel", "Wall_Weak", 30 - 40)]
        [InlineData("Bullet_AntiMateriel", "Human", 100 - 40)]
        [InlineData("Bullet_PlainProperties", "Wall", 300 - 40)]
        public void AntiMaterielBulletHitsASurvivingBuildingAgain(string bullet, string target, int hitPointsLeft)
        {
            Thing thing = Host.Spawn(target, new IntVec3(20, 0, 5), map);
            Projectile projectile = Host.Fire(bullet, new IntVec3(5, 0, 5), thing.Position, map);
            // Ticks run until the projectile is destroyed, which happens once it lands.
            while (!projectile.Destroyed)
            {
                Host.Tick();
            }

            Assert.Equal(hitPointsLeft, thing.HitPoints);
        }

        [Fact]
        public void SmokeShellLeavesAPuffEachTickBehindItGrowingToTheApexThenFading()
        {
            Projectile shell = Host.Fire("Shell_SmokeTrail", new IntVec3(5, 0, 25), new IntVec3(45, 0, 25), map);
            SmokeTrails.ProjectileProperties props = (SmokeTrails.ProjectileProperties)shell.def.projectile;
            // The snapshot lets Where(seen.Add) pick out only things that first appear on each
            // tick, because Add returns false for things already seen.
            HashSet<Thing> seen = new HashSet<Thing>(map.listerThings.AllThings);
            List<int> puffTicks = new List<int>();
            for (int tick = 1; !shell.Destroyed; tick++)
            {
                Host.Tick();
                foreach (Mote puff in map.listerThings.AllThings.OfType<Mote>().Where(seen.Add))
                {
                    puffTicks.Add(tick);
                    // Phase climbs from 0 to 1 between the start tick and the apex, then falls
                    // back toward 0 by the end. For example, with start 10 and apex 20, tick 15
                    // gives 0.5.
                    float phase = tick <= props.smokeTickApex
                        ? (float)(tick - props.smokeTickStart) / (props.smokeTickApex - props.smokeTickStart)
                        : (float)(props.smokeTickEnd - tick) / (props.smokeTickEnd - props.smokeTickApex);
                    float size = props.smokeIntensityRange.LerpThroughRange(phase);
                    // The scale is the size at that phase times a factor from 1.5 to 2.5, with a
                    // small float tolerance.
                    Assert.InRange(puff.Scale, 1.5f * size - 0.001f, 2.5f * size + 0.001f);
                    // The shell flies a cell a tick, so 1.5 to 2.5 ticks back is as many cells.
                    Assert.InRange(shell.ExactPosition.x - puff.exactPosition.x, 1.499f, 2.501f);
                    // The puffs stay on the shell's row, at z = 25.5.
                    Assert.Equal(25.5f, puff.exactPosition.z);
                }
            }

            // Exactly one puff is thrown on each tick from smokeTickStart up to smokeTickEnd - 1,
            // and none on any other tick.
            Assert.Equal(Enumerable.Range(props.smokeTickStart, props.smokeTickEnd - props.smokeTickStart), puffTicks);
        }

        [Fact]
        public void SmokeShellThrowsNoPuffOutsideTheMapOrWhenMotesAreSaturated()
        {
            // A shell fired from outside the map throws no mote at all.
            FireAndLand(new IntVec3(-40, 0, 25));
            Assert.Empty(map.listerThings.AllThings.OfType<Mote>());

            // Filling the map up to the low-priority mote limit saturates it. Because dust puffs
            // are motes too, the check looks for Mote_Smoke by name.
            for (int i = 0; i < MoteCounter.LowPriorityLimit; i++)
            {
                Host.Spawn("Mote_DustPuff", new IntVec3(1, 0, 1), map);
            }
            FireAndLand(new IntVec3(5, 0, 25));
            Assert.DoesNotContain(map.listerThings.AllThings, x => x.def.defName == "Mote_Smoke");
        }

        private void FireAndLand(IntVec3 from)
        {
            Projectile shell = Host.Fire("Shell_SmokeTrail", from, new IntVec3(45, 0, 25), map);
            while (!shell.Destroyed)
            {
                Host.Tick();
            }
        }
    }
}
