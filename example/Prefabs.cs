using Ixmetro.Game;
using Ixmetro.ShipDesigner;
using MLAPI;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>The game's prefabs, as the editor would hold them: assets outside the scene that never wake or run.</summary>
    public class Prefabs
    {
        public GameObject Player, Enemy, Torpedo, HealthBar, ShipPart, CompassPoint, ShipButton;
        public GameObject ComponentPanel, ComponentLeftButton, ComponentRightButton, ComponentSideButton, ModuleButton, NewShipButton, HardModule, Node;

        public Prefabs()
        {
            HealthBar = Prefab(() =>
            {
                var g = Obj("HealthBar");
                var blue = Image("BarBlue", g.transform);
                var red = Image("BarRed", g.transform);
                Add<global::HealthBar>(g, ("_barBlue", blue), ("_barRed", red), ("_bar", blue));
                return g;
            });
            ShipPart = Prefab(() =>
            {
                var g = Obj("ShipPart");
                g.AddComponent<MeshFilter>();
                g.AddComponent<MeshRenderer>();
                g.AddComponent<MeshCollider>();
                return g;
            });
            CompassPoint = Prefab(() => Image("CompassPoint", null).gameObject);
            ShipButton = Prefab(() => Button("ShipButton", null, label: "").gameObject);
            Torpedo = Prefab(() =>
            {
                var g = Obj("Torpedo");
                var model = Obj("Model", g.transform);
                var explosion = Obj("Explosion", g.transform).AddComponent<ParticleSystem>();
                explosion.playOnAwake = false;
                var bubbles = Obj("Bubbles", g.transform).AddComponent<ParticleSystem>();
                Add<SimpleTorpedo>(g, ("modelHolder", model), ("torpedoExplosion", explosion), ("torpedoMovementBubbles", bubbles));
                g.AddComponent<Rigidbody>();
                Add<BoxCollider>(g, ("size", new Vector3(0.5f, 0.5f, 0.5f)));
                return g;
            });
            Player = Prefab(() =>
            {
                var g = Obj("Player");
                g.AddComponent<NetworkObject>();
                g.AddComponent<Rigidbody>();
                Add<BoxCollider>(g, ("size", new Vector3(1.2f, 1.2f, 5.2f)));
                var model = Obj("Model", g.transform);
                model.transform.localRotation = Quaternion.Euler(0, 90, 0);
                var guns = Guns(g.transform);
                var bubbles = Obj("Bubbles", g.transform).AddComponent<ParticleSystem>();
                var player = Add<Player>(g, ShipValues(guns, model, 100, 10, 60)
                    .Concat(("_cameraOffset", new Vector3(0, 2, -8)), ("_playerMovementBubbles", bubbles)));
                var input = Add<InputController>(g, ("player", player));
                Add<RespawnController>(g, ("scripts", new Behaviour[] { input }));
                return g;
            });
            Enemy = Prefab(() =>
            {
                var g = Obj("Enemy");
                g.AddComponent<Rigidbody>();
                Add<BoxCollider>(g, ("size", new Vector3(1.5f, 1.5f, 3f)));
                var model = Obj("Model", g.transform);
                var guns = Guns(g.transform);
                Add<EnemyShipOne>(g, ShipValues(guns, model, 20, 3, 20)
                    .Concat(("wayPoints", new GameObject[0]), ("_stopDistance", 5f)));
                return g;
            });

            ComponentPanel = Prefab(() => UIObject("ComponentPanel"));
            ComponentLeftButton = Prefab(() => Button("ComponentLeftButton", null).gameObject);
            ComponentRightButton = Prefab(() => Button("ComponentRightButton", null).gameObject);
            ComponentSideButton = Prefab(() => Button("ComponentSideButton", null, label: "").gameObject);
            ModuleButton = Prefab(() => Button("ModuleButton", null).gameObject);
            NewShipButton = Prefab(() =>
            {
                var b = Button("NewShipButton", null);
                var field = Input("InputField (TMP)", b.transform);
                field.textComponent = Text("Text", UIObject("Text Area", field.transform).transform);
                return b.gameObject;
            });
            HardModule = Prefab(() =>
            {
                var g = Obj("HardModule");
                g.AddComponent<HardModuleInstance>();
                g.AddComponent<MeshFilter>();
                g.AddComponent<MeshRenderer>();
                g.AddComponent<MeshCollider>();
                return g;
            });
            Node = Prefab(() =>
            {
                var g = Obj("Node");
                g.AddComponent<NodeInstance>();
                g.AddComponent<MeshRenderer>();
                Add<SphereCollider>(g, ("radius", 0.3f));
                return g;
            });
        }

        private ParticleSystem Guns(Transform parent)
        {
            var guns = Obj("Guns", parent).AddComponent<ParticleSystem>();
            var hitEffect = Obj("HitEffect", guns.transform).AddComponent<ParticleSystem>();
            hitEffect.playOnAwake = false;
            Add<ParticleWeapons>(guns.gameObject, ("collidedParticleSystem", hitEffect), ("_particleSystem", guns));
            return guns;
        }

        /// <summary>The inspector's values of a Ship: its parts, life and speeds.</summary>
        private (string, object)[] ShipValues(ParticleSystem guns, GameObject model, float life, float speed, float rotationSpeed) => new (string, object)[]
        {
            ("bulletParticleSystem", guns), ("torpedoModel", Torpedo), ("_shipPartPrefab", ShipPart), ("_modelHolder", model),
            ("_startLivePoints", life), ("_healthBarPrefab", HealthBar), ("_healthBarOffset", new Vector3(0, 2, 0)),
            ("_forwardSpeed", speed), ("_backwardSpeed", speed / 2), ("_sidewardSpeed", speed / 2), ("_upwardSpeed", speed / 2),
            ("_rotationSpeed", rotationSpeed),
        };
    }

    internal static class ValuesExtensions
    {
        public static (string, object)[] Concat(this (string, object)[] a, params (string, object)[] b) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(a, b));
    }
}
