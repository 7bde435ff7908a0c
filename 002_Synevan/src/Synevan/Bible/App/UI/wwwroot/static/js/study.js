// The study panel: resize from its handle and follow cross-references in the notes. One panel at a
// time, so the state lives here.
let state = null;

export function attachStudy(panel, handle, body, dotnetRef) {
    detachStudy();
    let start = null;
    const right = () => panel.dataset.dock === 'right';
    const down = e => {
        start = { x: e.clientX, y: e.clientY, w: panel.offsetWidth, h: panel.offsetHeight };
        handle.setPointerCapture?.(e.pointerId);
        e.preventDefault();
    };
    const move = e => {
        if (!start) return;
        if (right()) {
            const w = Math.min(window.innerWidth * 0.8, Math.max(240, start.w + start.x - e.clientX));
            panel.style.setProperty('--study-w', Math.round(w) + 'px');
        } else {
            const h = Math.min(window.innerHeight * 0.85, Math.max(120, start.h + start.y - e.clientY));
            panel.style.setProperty('--study-h', Math.round(h) + 'px');
        }
    };
    const up = () => { start = null; };
    // Notes link other passages as data-ref="book,chapter[,verse[,endChapter,endVerse]]".
    const click = e => {
        const link = e.target.closest('.verse-study-notes [data-ref]');
        if (!link || !body.contains(link)) return;
        e.preventDefault();
        dotnetRef.invokeMethodAsync('OnNoteReference', link.dataset.ref);
    };
    handle.style.touchAction = 'none';
    handle.addEventListener('pointerdown', down);
    handle.addEventListener('pointermove', move);
    handle.addEventListener('pointerup', up);
    handle.addEventListener('pointercancel', up);
    body.addEventListener('click', click);
    state = () => {
        handle.removeEventListener('pointerdown', down);
        handle.removeEventListener('pointermove', move);
        handle.removeEventListener('pointerup', up);
        handle.removeEventListener('pointercancel', up);
        body.removeEventListener('click', click);
    };
}

// Keeps the selected verses in sight above the bottom dock, or beside the right one.
export function revealSelection(panel) {
    const selected = document.querySelector('[data-verse].is-selected, [data-verse].selected');
    if (!selected || !panel) return;
    const box = selected.getBoundingClientRect();
    const dock = panel.getBoundingClientRect();
    const covered = panel.dataset.dock === 'right' ? box.right > dock.left && box.left < dock.left : box.bottom > dock.top;
    if (covered || box.top < 0) {
        selected.scrollIntoView({ block: 'center' });
    }
}

export function detachStudy() {
    state?.();
    state = null;
}
