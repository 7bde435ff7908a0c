// Shared controls: bottom sheet, split pane, verse taps and reveal. Each attach keeps the abort
// controller of its listeners under the element it was attached to, so detach(el) serves every
// caller and ignores unknown ones.
const listeners = new WeakMap();

// Ends what was attached to el before, and answers the signal that ends what is attached now.
function listening(el) {
    detach(el);
    const controller = new AbortController();
    listeners.set(el, controller);
    return controller.signal;
}

export function detach(el) {
    const controller = el && listeners.get(el);
    if (controller) {
        listeners.delete(el);
        controller.abort();
    }
}

// Drag or swipe the sheet down to dismiss it; Tab stays inside the sheet while it is open.
export function attachSheet(sheet, handle, dotnetRef) {
    let startY = null;
    let moved = 0;
    const down = e => {
        // Only the handle, or the sheet when its body is scrolled to the top, starts a drag.
        const body = sheet.querySelector('.sheet-body');
        if (e.target.closest('.sheet-handle') || !body || body.scrollTop <= 0) {
            startY = e.clientY;
            moved = 0;
        }
    };
    const move = e => {
        if (startY === null) return;
        moved = Math.max(0, e.clientY - startY);
        sheet.style.transform = moved ? `translateY(${moved}px)` : '';
    };
    const up = () => {
        if (startY === null) return;
        startY = null;
        sheet.style.transform = '';
        if (moved > Math.min(120, sheet.offsetHeight / 3)) {
            dotnetRef.invokeMethodAsync('RequestClose');
        }
    };
    const trap = e => {
        if (e.key !== 'Tab') return;
        const items = [...sheet.querySelectorAll('a[href],button:not([disabled]),input:not([disabled]),select,textarea,[tabindex]:not([tabindex="-1"])')]
            .filter(el => el.offsetParent !== null);
        if (!items.length) {
            e.preventDefault();
            return;
        }
        const first = items[0];
        const last = items[items.length - 1];
        if (e.shiftKey && (document.activeElement === first || document.activeElement === sheet)) {
            e.preventDefault();
            last.focus();
        } else if (!e.shiftKey && document.activeElement === last) {
            e.preventDefault();
            first.focus();
        }
    };
    handle.style.touchAction = 'none';
    const signal = listening(sheet);
    sheet.addEventListener('pointerdown', down, { signal });
    window.addEventListener('pointermove', move, { signal });
    window.addEventListener('pointerup', up, { signal });
    window.addEventListener('pointercancel', up, { signal });
    sheet.addEventListener('keydown', trap, { signal });
}

// Drag the divider: --split follows the pointer and the final percentage (20-80) goes to .NET.
export function attachSplit(container, divider, dotnetRef, vertical) {
    let dragging = false;
    let position = null;
    const at = e => {
        const box = container.getBoundingClientRect();
        const fraction = vertical ? (e.clientY - box.top) / box.height : (e.clientX - box.left) / box.width;
        return Math.min(80, Math.max(20, Math.round(fraction * 1000) / 10));
    };
    const down = e => {
        dragging = true;
        divider.setPointerCapture?.(e.pointerId);
        e.preventDefault();
    };
    const move = e => {
        if (!dragging) return;
        position = at(e);
        container.style.setProperty('--split', position + '%');
    };
    const up = () => {
        if (!dragging) return;
        dragging = false;
        if (position !== null) {
            dotnetRef.invokeMethodAsync('OnSplitChanged', position);
            position = null;
        }
    };
    const signal = listening(container);
    divider.addEventListener('pointerdown', down, { signal });
    divider.addEventListener('pointermove', move, { signal });
    divider.addEventListener('pointerup', up, { signal });
    divider.addEventListener('pointercancel', up, { signal });
}

// Scrolls the element the selector names (inside root) into view.
export function revealCurrent(root, selector) {
    root?.querySelector(selector)?.scrollIntoView({ block: 'center' });
}

// Reports a tap on a [data-verse] element with its rectangle in document coordinates.
export function observeTaps(passage, dotnetRef) {
    const click = e => {
        const el = e.target.closest('[data-verse]');
        if (!el || !passage.contains(el) || window.getSelection()?.toString()) return;
        const r = el.getBoundingClientRect();
        dotnetRef.invokeMethodAsync('OnVerseTapped', el.dataset.verse,
            { top: r.top + window.scrollY, left: r.left + window.scrollX, width: r.width, height: r.height });
    };
    passage.addEventListener('click', click, { signal: listening(passage) });
}
