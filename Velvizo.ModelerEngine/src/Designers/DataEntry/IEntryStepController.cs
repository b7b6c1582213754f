/*
 * Lists what a data-entry step controller exposes: drawing, loading, focus, disabling on update,
 * pre-save hooks for insert and update, and saving.
 */
using SD = System.Drawing;
using Velvizo;

namespace Velvizo.ModelerEngine.Designers.DataEntry {
    public interface IEntryStepController {

        void Draw();

        void OnLoad();

        bool NeedDisableOnUpdate();

        void DisableOnUpdate();

        void Focus();

        void Load();

        bool NeedSave();


        void BeforeSaveInsert();

        void BeforeSaveUpdate();


        void Save();

        void Additions();

    }
}
