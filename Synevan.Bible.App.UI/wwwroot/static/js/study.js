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
    state = new AbortController();
    const signal = state.signal;
    handle.addEventListener('pointerdown', down, { signal });
    handle.addEventListener('pointermove', move, { signal });
    handle.addEventListener('pointerup', up, { signal });
    handle.addEventListener('pointercancel', up, { signal });
    body.addEventListener('click', click, { signal });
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
    state?.abort();
    state = null;
}
